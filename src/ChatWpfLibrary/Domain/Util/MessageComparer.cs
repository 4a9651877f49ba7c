using System.Collections;
using ChatWpfLibrary.Domain.Models;

namespace ChatWpfLibrary.Domain.Util;

/// <summary>
/// MessageHistoryModel 솔팅을 위한 Comparer
/// </summary>
public class MessageComparer : IComparer
{
    /// <summary>
    /// msg.sn 으로 비교
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public int Compare(object x, object y)
    {
        // Orders by ascending sn; nulls and non-MessageModel items compare equal to everything, so
        // the sort places them arbitrarily.
        if (x == null || y == null)
        {
            return 0;
        }
        if (x is not MessageModel || y is not MessageModel)
        {
            return 0;
        }
        return (x as MessageModel)!.sn - (y as MessageModel)!.sn;
    }
}
