/*
 * Attribute that tags a class with a push provider name, kept in the settable Name property.
 */
using System;

namespace Talneren.Push.Application
{
    public class PushProviderAttribute : Attribute
    {
        public PushProviderAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
