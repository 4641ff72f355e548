/*
 * Attribute holding a provider name, set by its constructor and writable afterwards.
 */
using System;

namespace Talneren.Sms.Application
{
    public class SmsProviderAttribute : Attribute
    {
        public SmsProviderAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
