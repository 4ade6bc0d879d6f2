/*
 * Enumerations of server kinds and of a server instance's status, normal or banned.
 */
using Brarovo.Card.Common;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.DAL;

namespace Brarovo.Card.Domain.BO
{
    public enum ServerType
    {
        PosServer,
        MainServer
    }

    public enum ServerInstanceStatus
    {
        Normal,
        Banned
    }
}
