/*
 * Describes one configurable position in a response template. It holds an ordering position, a
 * counter code, a retriever type, and source name, destination name and comment, each paired with
 * its own enable flag. Update copies every one of these from a template item after the base
 * update.
 */
using System;
using Brarovo.Card.Domain.BO.DB;
using Brarovo.Card.Domain.Exceptions;
using Brarovo.Card.Common;
using JetBrains.Annotations;

namespace Brarovo.Card.Domain.BO
{
    public class CustomResponseTemplateItem : BaseUpdatableEntity
    {
        private String comment;
        private String counterCode;
        private String destinationName;
        private bool enableComment;
        private bool enableDestination;
        private bool enableSource;
        /// <summary>
        /// The item's place in the template.
        /// </summary>
        private Int32 position;
        private ValueRetrieverType retrieverType;
        private String sourceName;

        public virtual Int32 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Each Enable flag pairs with the text field that follows it; they are stored
        /// independently, and nothing here ties them together.
        /// </summary>
        public virtual bool EnableSource
        {
            get { return enableSource; }
            set { enableSource = value; }
        }

        public virtual String SourceName
        {
            get { return sourceName; }
            set { sourceName = value; }
        }

        /// <summary>
        /// Not checked against any existing counter here.
        /// </summary>
        public virtual String CounterCode
        {
            get { return counterCode; }
            set { counterCode = value; }
        }

        public virtual bool EnableDestination
        {
            get { return enableDestination; }
            set { enableDestination = value; }
        }

        public virtual String DestinationName
        {
            get { return destinationName; }
            set { destinationName = value; }
        }

        public virtual bool EnableComment
        {
            get { return enableComment; }
            set { enableComment = value; }
        }

        public virtual String Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public virtual ValueRetrieverType RetrieverType
        {
            get { return retrieverType; }
            set { retrieverType = value; }
        }

        #region Implementation of IUpdatable

        /// <summary>
        /// Copies all nine fields unconditionally, with no check that the template is a different
        /// instance.
        /// </summary>
        public override void Update(IUpdatable template)
        {
            base.Update(template);
            CustomResponseTemplateItem resp = ValidateClass<CustomResponseTemplateItem>(template);
            position = resp.position;
            enableSource = resp.enableSource;
            sourceName = resp.sourceName;
            enableDestination = resp.enableDestination;
            destinationName = resp.destinationName;
            enableComment = resp.enableComment;
            comment = resp.comment;
            counterCode = resp.counterCode;
            retrieverType = resp.retrieverType;
        }

        #endregion
    }
}
