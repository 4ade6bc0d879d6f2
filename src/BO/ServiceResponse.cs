/*
 * Holds the reply to a service request: a Guid identity created at construction, the host time, an
 * operation sum and a list of blocks. SortBlocks orders the blocks by their Position. Equality and
 * hashing use the Guid, so two responses are equal only when their ids match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Brarovo.Card.Domain.BO
{
    public class ServiceResponse
    {
        public ServiceResponse()
        {
            id = Guid.NewGuid();
        }

        public ServiceResponse(DateTime hostTime):this()
        {
            this.hostTime = hostTime;
        }

        public virtual Guid Id
        {
            get { return id; }
            protected set { id = value; }
        }

        public virtual IList<ServiceResponseBlock> Blocks
        {
            get { return blocks; }
            // A null assignment becomes an empty list, so AddBlock never finds blocks null.
            protected set { blocks = value ?? new List<ServiceResponseBlock>(); }
        }

        /// <summary>
        /// Sorts in place when the backing list is a List; any other IList is copied, sorted and
        /// swapped in. List.Sort is unstable, so blocks with equal Position may change their
        /// relative order.
        /// </summary>
        public virtual void SortBlocks()
        {
            if (blocks == null || blocks.Count < 2)
            {
                return;
            }
            var list = blocks as List<ServiceResponseBlock>;
            if (list != null)
            {
                list.Sort();
                return;
            }
            list = new List<ServiceResponseBlock>(blocks);
            list.Sort();
            blocks = list;
        }

        /// <summary>
        /// Unlike the other members, not virtual.
        /// </summary>
        public decimal OperationSum { get; set; }

        public virtual DateTime HostTime
        {
            get { return hostTime; }
            set { hostTime = value; }
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public override bool Equals([CanBeNull] object obj)
        {
            var response = obj as ServiceResponse;
            if (response == null)
            {
                return false;
            }
            return id.Equals(response.id);
        }

        public virtual void AddBlock([NotNull] ServiceResponseBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException("block");
            }
            blocks.Add(block);
        }

        private IList<ServiceResponseBlock> blocks = new List<ServiceResponseBlock>();
        private DateTime hostTime;
        private Guid id;
    }
}
