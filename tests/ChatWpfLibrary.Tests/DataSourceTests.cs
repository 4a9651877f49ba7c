using ChatWpfLibrary.Domain.DataSources;
using ChatWpfLibrary.objects;

namespace ChatWpfLibrary.Tests
{
    /// <summary>
    /// The database side of opening a chat, browsing, host pushes, search and forward, over the data of TestFolder
    /// (owner 1, peer 2, server 5), through the instances WindowsClass.OpenWindow builds.
    /// </summary>
    public class DataSourceTests
    {
        private static MessageDbDataSource Messages => MessageDbDataSource.GetInstance("", true);
        private static ContactDbDataSource Contacts => ContactDbDataSource.GetInstance(0, "");

        /// <summary>
        /// Both ends are included, so Sns(151, 250) is the 100 sns from 151 to 250.
        /// </summary>
        private static IEnumerable<int> Sns(int first, int last) => Enumerable.Range(first, last - first + 1);

        [Fact]
        public void OpenChat_ShowsTheNewestPage()
        {
            // the 100 newest, the file 240 with an empty msg included; the empty texts 251-252 and 253-255 (other owner, other peers) left out
            Assert.Equal(Sns(151, 250), Messages.GetMessageEntities(1, 2).Keys);
        }

        [Fact]
        public void OpenChat_AtATag_LoadsFromTheTagWithMarginOrElseTheNewestPage()
        {
            // from the tagged message to the newest, with the 99 before it
            Assert.Equal(Sns(21, 250), Messages.GetMessageEntitiesFromTagWithMargin(1, 2, "tag120", 99).Keys);
            // An unknown tag falls back to the same page as opening the chat.
            Assert.Equal(Sns(151, 250), Messages.GetMessageEntitiesFromTagWithMargin(1, 2, "unknown", 99).Keys);
        }

        [Fact]
        public void BrowseHistory_OlderPageRangeAndDates()
        {
            // These are the 100 messages before sn 120, without it.
            Assert.Equal(Sns(20, 119), Messages.GetMessageEntities(1, 2, 120).Keys);
            // The end sn is left out, so 50 to 60 gives 50-59.
            Assert.Equal(Sns(50, 59), Messages.GetMessageEntitiesInRange(1, 2, 50, 60).Keys);

            // every shown message but sn 0, in order, with its time
            var dates = Messages.GetDateFromMessages(1, 2);
            Assert.Equal(Sns(1, 250), dates.Select(d => d.Item1));
            Assert.All(dates, d => Assert.Equal("t" + d.Item1, d.Item2));
        }

        [Fact]
        public void HostPush_ReadsBackTheMessageBySn()
        {
            var message = Messages.GetMessageEntity(245, 5, 1, 2);
            Assert.Equal(("needle again", "tag245"), (message.msg, message.tag));
            Assert.Null(Messages.GetMessageEntity(253, 5, 1, 2));

            // the last sn of the conversation, -1 when it has none
            Assert.Equal(252, Messages.GetLastSN(5, 1, 2));
            Assert.Equal(-1, Messages.GetLastSN(5, 1, 4));
        }

        [Fact]
        public void Search_FindsTheTextMessagesAndFileNamesThatMatch()
        {
            // not the file 200 whose msg says needle, nor the other conversations (253, 254)
            var expected = new List<(int, string)> { (30, "tag30"), (120, "tag120"), (240, "tag240"), (245, "tag245") };
            Assert.Equal(expected, Messages.GetCountMessageEntitiesFromText("needle", 1, 2));
        }

        [Fact]
        public void Search_LoadsThePageAroundAMatchWithMargin()
        {
            // from the match up to the oldest one shown (151 excluded), with the 99 before it; nothing when the range holds no message
            Assert.Equal(Sns(21, 150), Messages.GetMessageEntitiesInRangeWithMargin(1, 2, 120, 151).Keys);
            Assert.Empty(Messages.GetMessageEntitiesInRangeWithMargin(1, 2, 251, 253));
        }

        [Fact]
        public void SearchValue_GivesThePreviousAndNextMatch()
        {
            var search = new SearchValue("needle") { matchesListSN = { (30, "tag30"), (120, "tag120"), (240, "tag240"), (245, "tag245") } };

            // first call: the closest match at or below the position; once lastSN is set: the match before it
            Assert.Equal(120, search.GetPreviousSNToSearch(200));
            // lastSN is still 120 from the first call, so this gives the match before 120.
            Assert.Equal(30, search.GetPreviousSNToSearch(200));

            // first call from the match at the position: the one after it; once lastSN is set: the match after it
            search.lastSN = -1;
            Assert.Equal(240, search.GetNextSNToSearch(120));
            // After the call above, lastSN is left at 120, so it is moved to 240 here. Once lastSN
            // is set, closestSN 0 plays no part.
            search.lastSN = 240;
            Assert.Equal(245, search.GetNextSNToSearch(0));
        }

        [Fact]
        public void Forward_ListsTheContactsByTheirLatestMessage()
        {
            // carol (254), bob (252), dave (none); erin is eliminated, contact 2 of owner 9 is not ours
            Assert.Equal(new[] { 3, 2, 4 }, Contacts.GetContactEntitiesOrderByMaxSN(1, 5).Select(c => c.dbid));

            // two conversations whose latest messages have the same sn
            Assert.Equal(new[] { 2, 3 }, Contacts.GetContactEntitiesOrderByMaxSN(7, 5).Select(c => c.dbid).Order());
        }

        [Fact]
        public void Forward_ReadsTheContactsOfAListOfIdsAndOneContact()
        {
            // The contacts come in the order of the ids given, and 99, which has no contact, is
            // dropped.
            Assert.Equal(new[] { "dave", "bob" }, Contacts.GetContactEntitiesFromAListOfId(1, new List<int> { 4, 2, 99 }).Select(c => c.username));
            Assert.Equal("bob", Contacts.GetContactEntity(1, 2).username);
        }
    }
}
