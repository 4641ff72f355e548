namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// External identifier of the client in the system of parent or previous owner.
    /// </summary>
    public class ExternalId
    {
        /// <summary>
        /// System name, e.g. "CRM-Live"
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// External identifier value
        /// </summary>
        public string Value { get; protected set; }

        /// <summary>
        /// Both values are set only here. Protected setters keep them fixed for outside code
        /// afterwards.
        /// </summary>
        public ExternalId(string name, string value)
        {
            Name = name;
            Value = value;
        }

        protected ExternalId()
        {
        }
    }
}
