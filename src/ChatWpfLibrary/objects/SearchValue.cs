/*
 * Steps through the matches of a text search, held in matchesListSN as (SN, text) pairs in list
 * order. lastSN marks the current match and is -1 before any navigation. On the first call, each
 * direction picks the match nearest closestSN on its side. After that, calls return the match one
 * position before or after lastSN, clamped to the list ends.
 */
namespace ChatWpfLibrary.objects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using static System.Net.Mime.MediaTypeNames;

    class SearchValue
    {
        public string SearchingText = "";
        public int lastSN = -1;
        public List<(int, string)> matchesListSN = new List<(int, string)>();

        public SearchValue(string text)
        {
            SearchingText = text;
        }

        public int GetPreviousSNToSearch(int closestSN)
        {
            bool isFirstSearch = false;
            // Scanning backwards, the smallest non-negative closestSN - match wins. For example,
            // with matches [10,20,30] and closestSN 25, 30 gives -5 and is replaced by 20 with 5,
            // and 10 with 15 loses, so lastSN is 20.
            if (lastSN == -1 && matchesListSN.Count > 0)
            {
                isFirstSearch = true;
                lastSN = matchesListSN.Last().Item1;
                int closestSNDistance = -1;
                foreach ((int, string) tuple in matchesListSN.AsEnumerable().Reverse())
                {
                    int match = tuple.Item1;
                    if (closestSN - match < closestSNDistance || closestSNDistance < 0)
                    {
                        closestSNDistance = closestSN - match;
                        lastSN = match;
                    }
                }
            }
            int index = 0;
            foreach ((int, string) tuple in matchesListSN)
            {
                if (tuple.Item1 == lastSN)
                    break;
                index++;
            }
            // The first search returns the match it found; later searches return the one before
            // lastSN, never below index 0. An empty list throws on this index.
            return matchesListSN[Math.Max(index - (isFirstSearch ? 0 : 1), 0)].Item1;
        }

        public int GetNextSNToSearch(int closestSN)
        {
            if (lastSN == -1 && matchesListSN.Count> 0)
            {
                
                lastSN = matchesListSN[0].Item1;
                // Scanning forward uses the same rule on match - closestSN. For example, matches
                // [10,20,30] and closestSN 15 pick 20.
                int closestSNDistance = -1;
                foreach ((int, string) tuple in matchesListSN)
                {
                    int match = tuple.Item1;
                    if (match - closestSN < closestSNDistance || closestSNDistance < 0)
                    {
                        closestSNDistance = match - closestSN;
                        lastSN = match;
                    }
                }
            }
            // index starts at 1 so the loop ends on the position after lastSN. With lastSN 20 in
            // [10,20,30], index is 2 and 30 is returned; this happens on the first call too.
            int index = 1;
            foreach ((int, string) tuple in matchesListSN)
            {
                if (tuple.Item1 == lastSN)
                    break;
                index++;
            }
            // The clamp returns the last match when lastSN is already at the end.
            return matchesListSN[Math.Min(index, matchesListSN.Count - 1)].Item1;
        }


    }
}
