using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.objects;

namespace ChatWpfLibrary.Tests
{
    public class PartsTests
    {
        [Fact]
        public void VCardReader_ReadsNameFirstTelephoneAndFoldedPhoto()
        {
            var path = Path.Combine(TestFolder.Root, "card.vcf");
            // The line starting with a space continues PHOTO, so "AQID" and "BAUG" join into one
            // base64 value, bytes 1 to 6.
            File.WriteAllText(path, "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Rossi\\, Anna\r\nTEL;TYPE=CELL:+39 333 1234567\r\n"
                + "TEL;TYPE=WORK:+39 02 7654321\r\nPHOTO;ENCODING=b;TYPE=JPEG:AQID\r\n BAUG\r\nEND:VCARD\r\n");

            var contact = new VCardReader(path).GetContact();
            // Only the first TEL is taken, and the escaped comma in FN comes back as a plain
            // comma.
            Assert.Equal(("Rossi, Anna", "+39 333 1234567"), (contact.FormattedName, contact.Telephone));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, contact.Image);

            // A missing file gives empty strings and a null image instead of an exception.
            var missing = new VCardReader(Path.Combine(TestFolder.Root, "missing.vcf")).GetContact();
            Assert.Equal(("", "", null), (missing.FormattedName, missing.Telephone, missing.Image));

            // vCard 2.1 as phones export it: a quoted-printable name with a soft line break, and a card with N but no FN
            File.WriteAllText(path, "BEGIN:VCARD\r\nVERSION:2.1\r\nFN;CHARSET=UTF-8;ENCODING=QUOTED-PRINTABLE:Jos=C3=A9 =\r\nN=C3=A8\r\n"
                + "TEL;CELL:+39 333 1111111\r\nEND:VCARD\r\n");
            // The trailing "=" is a soft line break, so the two lines join into one UTF-8 name.
            var quoted = new VCardReader(path).GetContact();
            Assert.Equal(("José Nè", "+39 333 1111111"), (quoted.FormattedName, quoted.Telephone));

            File.WriteAllText(path, "BEGIN:VCARD\r\nVERSION:2.1\r\nN:Rossi;Anna;;;\r\nTEL;CELL:+39 333 2222222\r\nEND:VCARD\r\n");
            // With no FN, the name is built from N as given name then family name.
            Assert.Equal("Anna Rossi", new VCardReader(path).GetContact().FormattedName);
        }

        [Fact]
        public void MimeTypeMapper_GivesTheFragmentGetFileTypeDecidesOn()
        {
            // MainViewModel.GetFileType takes the first fragment the type contains, in this order: contact, file, video, image, audio
            string[] order = { Const.occurrencesFile[4], Const.occurrencesFile[0], Const.occurrencesFile[1], Const.occurrencesFile[2], Const.occurrencesFile[3] };
            // First throws when no fragment matches, so every extension asserted here must map to
            // one of them.
            string Kind(string extension) => order.First(MimeTypeMapper.GetMimeType(extension).Contains);

            Assert.Equal("image", Kind(".jpg"));
            Assert.Equal("video", Kind(".mp4"));
            Assert.Equal("audio", Kind(".m4a"));
            Assert.Equal("application", Kind(".pdf"));
            Assert.Equal("vcard", Kind(".vcf"));
            // An unknown extension gives null, not a default type.
            Assert.Null(MimeTypeMapper.GetMimeType(".nosuchkind"));
        }

        [Fact]
        public void CurrentUserInfo_ChildResolvesToItsParentsData()
        {
            object parent = new object(), child = new object();
            // The static test value is read when the pair is registered, so it is set before each
            // case.
            CurrentUserInfo.test = new UserData(7);
            CurrentUserInfo.Instance.SetTest(parent, child);
            CurrentUserInfo.Instance.SetTestSingle(parent);

            Assert.Equal(7, CurrentUserInfo.Instance.GetInfo(child).owner_id);
            // Same instance, not an equal copy.
            Assert.Same(CurrentUserInfo.Instance.GetInfo(parent), CurrentUserInfo.Instance.GetInfo(child));

            // nested: the grandchild is registered under the child before the top parent is confirmed
            object top = new object(), middle = new object(), bottom = new object();
            // A different owner than the first case, so a stale value would fail the check.
            CurrentUserInfo.test = new UserData(8);
            CurrentUserInfo.Instance.SetTest(top, middle);
            CurrentUserInfo.Instance.SetTest(middle, bottom);
            CurrentUserInfo.Instance.SetTestSingle(top);
            // The grandchild reaches the top's data through the middle one.
            Assert.Equal(new[] { 8, 8 }, new[] { middle, bottom }.Select(o => CurrentUserInfo.Instance.GetInfo(o).owner_id));
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        public void UpdateClient_IsUpdatableOnlyAboveTheLibraryMajorVersion(int aboveMajor, bool updatable)
        {
            // Taken from the library assembly, so the theory holds for whatever version it is
            // built with.
            int major = typeof(Const).Assembly.GetName().Version.Major;
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TestFolder.Root, "data")); // its constructor makes its Installer folder there
            try
            {
                // An equal major is not updatable; one above it is.
                Assert.Equal(updatable, new UpdateClient(major + aboveMajor).is_updatable());
            }
            finally
            {
                // Restoring a null value removes the variable again.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            }
        }
    }
}
