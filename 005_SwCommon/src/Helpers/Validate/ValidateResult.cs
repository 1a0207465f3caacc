using System;

namespace SW.Common.Helpers.Validate
{
    /// <summary>
    /// Hold the message emmited by one of validator classes that implement <see cref="IValidator" /> interface.
    /// </summary>
    public abstract class ValidateResult
    {
        /// <summary>
        /// Every result counts as an error unless a subclass overrides this.
        /// </summary>
        public virtual bool IsError { get => true; }

        /// <summary>Gets or sets the informational brief.
        /// </summary>
        /// <value>The informational brief.</value>
        public string Info { get; set; }

        /// <summary>
        /// In the base class this returns ToString, which is just Info.
        /// </summary>
        public virtual string Verbose { get => ToString(); }

        public string ToStringVerbose()
        {
            return Verbose;
        }

        public override string ToString()
        {
            return Info;
        }
    }

    public abstract class ValidateResultGeneric<T> : ValidateResult
    {
        /// <summary>Gets or sets the object that validated and contain error.
        /// </summary>
        /// <value>The target of validation.</value>
        public T Target { get; set; }

        /// <summary>Gets the source configuration file in that validated object is stated.
        /// </summary>
        /// <value>The source configuration file.</value>
        public virtual string Source { get => string.Empty; }

        /// <summary>Gets the source configuration file line number in that validated object is stated. If a single line contain multiple objects then the line number is undefined.
        /// </summary>
        /// <value>The line number in the source configuration file.</value>
        public virtual int LineNumber { get => 0; }

        /// <summary>
        /// With the base Source and LineNumber this ends in "Source file: ; Line number: 0" on a
        /// second line.
        /// </summary>
        public override string Verbose
        {
            get
            {
                return string.Format("{0}{1}Source file: {2}; Line number: {3}", ToString(), Environment.NewLine, Source, LineNumber);
            }
        }

        /// <summary>
        /// Target is formatted with its own ToString. A null Target leaves an empty slot.
        /// </summary>
        public virtual string Message
        {
            get
            {
                return string.Format("Object {0} is invalid. {1}", Target, Info);
            }
        }

        /// <summary>
        /// Returns Message rather than Info, so the generic Verbose starts with Message.
        /// </summary>
        public override string ToString()
        {
            return Message;
        }
    }
}
