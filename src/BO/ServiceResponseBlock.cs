/*
 * Holds one named value with a comment in a service response; instances order by Position.
 */
using System;

namespace Brarovo.Card.Domain.BO
{
    public class ServiceResponseBlock : IComparable<ServiceResponseBlock>
    {
        public virtual String Name { get; set; }
        public virtual Decimal Value { get; set; }
        public virtual String Comment { get; set; }
        public virtual Int32 Position { get; set; }

        /// <summary>
        /// A null other sorts before any block; otherwise only Position decides the order.
        /// </summary>
        public int CompareTo(ServiceResponseBlock other)
        {
            if (other == null)
            {
                return 1;
            }
            return Position.CompareTo(other.Position);
        }
    }
}
