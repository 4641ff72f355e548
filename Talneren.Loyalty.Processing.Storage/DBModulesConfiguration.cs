/*
 * Holds a process-wide, settable list of module descriptions, each with an id, a name, a version,
 * whether it is bundled with the host, and its assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Options;
using Talneren.Loyalty.ModulesWorker.Attributes;

namespace Talneren.Loyalty.Processing.Storage
{
    public static class DBModulesConfiguration
    {
        /// <summary>
        /// Static and initially empty, so every caller in the process reads and changes the same
        /// list.
        /// </summary>
        public static IList<DbModuleInfo> Modules { get; set; } = new List<DbModuleInfo>();
    }

    public class DbModuleInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsBundledWithHost { get; set; }
        public Version Version { get; set; }
        public System.Reflection.Assembly Assembly { get; set; }
        
    }
}
