/*
 * Persistent record of database import progress. It stores the last imported revision and part,
 * both -1 until assigned, and a list of executed script names that starts empty.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Card.Domain.BO.DB
{
    [Serializable]
    public class DBVersion : BaseEntity
    {
        private long importedRevision;
        private long importedPart;

        public DBVersion()
        {
            importedRevision = -1;
            importedPart = -1;
        }

        private ICollection<string> executedScripts = new List<string>();

        public virtual ICollection<string> ExecutedScripts
        {
            get { return executedScripts; }
            set { executedScripts = value; }
        }

        public virtual long ImportedRevision
        {
            get { return importedRevision; }
            set { importedRevision = value; }
        }

        public virtual long ImportedPart
        {
            get { return importedPart; }
            set { importedPart = value; }
        }
    }
}
