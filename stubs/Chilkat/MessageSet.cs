// Stand-in for Chilkat.MessageSet (outside library that no registry serves): the ids that Imap.Search found.
using System;
using System.Collections.Generic;

namespace Chilkat
{
    public class MessageSet : IDisposable
    {
        private readonly List<int> _ids;

        internal MessageSet(List<int> ids, bool hasUids)
        {
            _ids = ids;
            HasUids = hasUids;
        }

        public int Count => _ids.Count;
        public bool HasUids { get; }

        public int GetId(int index) => _ids[index];

        public void Dispose()
        {
        }
    }
}
