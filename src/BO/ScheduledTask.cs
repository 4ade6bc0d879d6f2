/*
 * Schedule entry tying a service to an accessor group and an organization, with an amount, a
 * comment and an interval type. NextExecution is computed from the interval and the current local
 * time when the task is built or updated. The parameterless constructor leaves it null.
 */
using System;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.BO {
    public class ScheduledTask : BaseRevisionEntity {
        private AccessorGroup group;
        private IntervalType intervalType;
        private Organization organization;
        private Service service;
        private DateTime? nextExecution;

        public ScheduledTask() {}

        public ScheduledTask(Service service, AccessorGroup group, Organization organization, IntervalType intervalType) {
            this.service = service;
            this.group = group;
            this.organization = organization;
            this.intervalType = intervalType;
            // Runs after intervalType is assigned because the next date is computed from it.
            UpdateNextExecutionInternal();
        }

        public virtual decimal Value { get; set; }

        public virtual AccessorGroup Group {
            get { return group; }
            set { group = value; }
        }

        public virtual IntervalType IntervalType {
            get { return intervalType; }
            set { intervalType = value; }
        }

        public virtual Organization Organization {
            get { return organization; }
            set { organization = value; }
        }

        public virtual Service Service {
            get { return service; }
            set { service = value; }
        }

        public virtual string Comment { get; set; }

        /// <summary>
        /// Value that shows when executor need to create scheduled tasks next time
        /// </summary>
        public virtual DateTime? NextExecution {
            get { return nextExecution; }
            set { nextExecution = value; }
        }

        /// <summary>
        /// Restarts the schedule from the current time, not from the previous NextExecution.
        /// </summary>
        public virtual void UpdateNextExecution() {
            UpdateNextExecutionInternal();
        }

        private void UpdateNextExecutionInternal() {
            nextExecution = CountersUtil.GetNextDate(intervalType, DateTime.Now);
        }

        /// <summary>
        /// Copies the template's fields, resolving entity references through
        /// EntitiesManager.GetSavedEntity. IntervalType must be assigned before
        /// UpdateNextExecution, which reads it. As a result, any update also resets the next run to
        /// count from now.
        /// </summary>
        public override void Update(IUpdatable template) {
            var st = ValidateClass<ScheduledTask>(template);

            Service = EntitiesManager.GetSavedEntity(st.Service);
            Organization = EntitiesManager.GetSavedEntity(st.Organization);
            IntervalType = st.IntervalType;
            Group = EntitiesManager.GetSavedEntity(st.Group);
            Value = st.Value;
            Comment = st.Comment;

            UpdateNextExecution();
        }

        public override string ToString() {
            return String.Format("Service:{0};Group:{1};Organization:{2};Value:{3};Comment:{4};NextExecution:{5}", 
                Service, Group, Organization, Value, Comment, NextExecution);
        }
    }
}
