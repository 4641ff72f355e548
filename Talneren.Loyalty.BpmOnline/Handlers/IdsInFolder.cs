/*
 * Immutable description of a set of record ids: everything (All), nothing (IsEmpty), or explicit
 * added and removed id lists. Two shared static instances cover the all and empty cases.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Handlers
{
    public class IdsInFolder
    {
        public Guid[] Added { get; }
        public Guid[] Removed { get; }
        public bool All { get; }
        public bool IsEmpty { get; }

        public IdsInFolder(bool all, bool isEmpty, Guid[] added, Guid[] removed)
        {
            All = all;
            IsEmpty = isEmpty;
            Added = added;
            Removed = removed;
        }

        public static IdsInFolder Empty = new IdsInFolder(false, true, new Guid[0], new Guid[0]);
        public static IdsInFolder AllIds = new IdsInFolder(true, false, new Guid[0], new Guid[0]);

    }
}
