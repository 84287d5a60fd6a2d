/*
 * Builds a read-only list of match results from parallel id and score arrays, dropping every entry
 * whose id does not exceed an invalid-id cutoff. Best is the first kept entry, or an invalid
 * result that carries the cutoff id. The indexer throws the SDK connector exception for
 * out-of-range indexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Fenlaza.IDKit.Structures
{
    public class SearchResult : ICollection
    {
        private MatchResult[] _matches = null;
        private MatchResult _bestMatch = null;

        public int Count { get { return _matches.Length; } }
        public MatchResult this[int index] { get
            {
                if (index < 0 || index >= _matches.Length)
                    throw new Fenlaza.Sdk.Commons.IEngineConnectorException("Candidate index out of range");
                return _matches[index];
            }
        }
        public MatchResult Best { get { return _bestMatch; } }


        /// <summary>
        /// The cutoff is 0 here, so only positive ids are kept.
        /// </summary>
        internal SearchResult(int[] ids, int[] scores)
        {
            Initialize(ids, scores, null, 0);
        }

        internal SearchResult(int[] ids, int[] scores, int[] indexes)
        {
            Initialize(ids, scores, indexes, 0);
        }

        internal SearchResult(int[] ids, int[] scores, int invalidId)
        {
            Initialize(ids, scores, null, invalidId);
        }

        internal SearchResult(int[] ids, int[] scores, int[] indexes, int invalidId)
        {
            Initialize(ids, scores, indexes, invalidId);
        }

        private void Initialize(int[] ids, int[] scores, int[] indexes, int invalidId)
        {
            // The scores and indexes arrays must be at least as long as ids; each score is
            // unpacked by the three-argument MatchResult constructor.
            MatchResult[] matches = new MatchResult[ids.Length];
            int j = 0;
            // For ids {5, 0, 9} with cutoff 0, matches holds 5 and 9 in slots 0 and 1, and j ends
            // at 2.
            for (int i = 0; i < matches.Length; i++)
                if (ids[i] > invalidId)
                    matches[j++] = new MatchResult(ids[i], scores[i], (indexes != null) ? indexes[i] : -1);
            _matches = new MatchResult[j];
            Array.Copy(matches, 0, _matches, 0, j);
            if (_matches.Length > 0)
            {
                // Best is chosen by position, so it is the top candidate only if the input is
                // ordered by rank.
                _bestMatch = _matches[0];
            }
            else
                _bestMatch = new MatchResult(invalidId);
        }

        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            _matches.CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        #endregion
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _matches.GetEnumerator();
        }

        #endregion
    }
}
