/*
 * Drives the file system manager against real files under USER_DATA_PATH and checks both the
 * results and which of success, fail and complete are called. Every request in a test is issued
 * before a single Frames(), so replies are checked together afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace IXBERO.Tests
{
    public class FileSystemTests : HostTest
    {
        [Fact]
        public void FilesAreWrittenReadCopiedStatedAndRemoved()
        {
            // The Guid gives each run its own folder, so files left in the host's lasting data
            // folder by earlier runs can't collide with this one.
            string dir = KS.USER_DATA_PATH + "/saves-" + Guid.NewGuid().ToString("N");
            string text = dir + "/a.txt";
            var failures = new List<string>();
            int completes = 0;
            Action<KSTextResponse> fail = r => failures.Add(r.errMsg);
            // Only the Mkdir and the first WriteFile pass complete, which is why two completes are
            // expected.
            Action<KSTextResponse> complete = r => completes++;

            KS.GetFileSystemManager().Mkdir(new MkdirParam { dirPath = dir, fail = fail, complete = complete });
            // "héllo" is 6 bytes in UTF-8 because é takes two, so the stat of this file must
            // report size 6.
            KS.GetFileSystemManager().WriteFile(new WriteFileStringParam { filePath = text, data = "héllo", fail = fail, complete = complete });
            KS.GetFileSystemManager().WriteFile(new WriteFileParam { filePath = dir + "/b.bin", data = new byte[] { 0, 1, 2, 255 }, fail = fail });
            KS.GetFileSystemManager().CopyFile(new CopyFileParam { srcPath = text, destPath = dir + "/c.txt", fail = fail });
            KSReadFileResponse read = null, bytes = null, part = null;
            KS.GetFileSystemManager().ReadFile(new ReadFileParam { filePath = dir + "/c.txt", encoding = "utf8", success = r => read = r });
            // With no encoding the content comes back as binData.
            KS.GetFileSystemManager().ReadFile(new ReadFileParam { filePath = dir + "/b.bin", success = r => bytes = r });
            // Position 1 and length 2 of { 0, 1, 2, 255 } select { 1, 2 }.
            KS.GetFileSystemManager().ReadFile(new ReadFileParam { filePath = dir + "/b.bin", encoding = "binary", position = 1, length = 2, success = r => part = r });
            KSStatResponse stat = null, one = null;
            // This runs while a.txt, b.bin and c.txt all still exist, since the Unlink is issued
            // later; the test expects four entries.
            KS.GetFileSystemManager().Stat(new KSStatOption { path = dir, success = r => stat = r });
            KS.GetFileSystemManager().Stat(new KSStatOption { path = text, recursive = false, success = r => one = r });
            // The write time is read now, before Unlink removes the file, and the stat must report
            // it in Unix milliseconds.
            long modified = new DateTimeOffset(File.GetLastWriteTimeUtc(text)).ToUnixTimeMilliseconds();
            bool accessed = false;
            KS.GetFileSystemManager().Access(new AccessParam { path = text, success = r => accessed = true });
            KS.GetFileSystemManager().Unlink(new UnlinkParam { filePath = text, fail = fail });
            string missing = null;
            // Access issued after the Unlink must fail with a message.
            KS.GetFileSystemManager().Access(new AccessParam { path = text, fail = r => missing = r.errMsg });
            Frames();

            Assert.Empty(failures);
            Assert.Equal(2, completes);
            Assert.Equal("héllo", read.stringData);
            // With utf8 the data comes back as stringData and binData stays null.
            Assert.Null(read.binData);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, bytes.binData);
            Assert.Equal(new byte[] { 1, 2 }, part.binData);
            Assert.Equal(4, stat.stats.Count);
            Assert.Equal(6, one.one_stat.size);
            Assert.Equal(modified, one.one_stat.lastModifiedTime);
            Assert.True(accessed);
            Assert.NotNull(missing);
            Assert.False(File.Exists(text));
        }

        [Fact]
        public void FailuresGoToFailThenComplete()
        {
            string dir = KS.USER_DATA_PATH + "/none-" + Guid.NewGuid().ToString("N");
            var calls = new List<string>();
            // The parent folder doesn't exist and nothing asks for recursive creation, so the call
            // must fail, then complete, and never succeed.
            KS.GetFileSystemManager().Mkdir(new MkdirParam
            {
                dirPath = dir + "/a/b",
                success = r => calls.Add("success"),
                fail = r => calls.Add("fail"),
                complete = r => calls.Add("complete")
            });
            KSReadFileResponse read = null;
            KS.GetFileSystemManager().ReadFile(new ReadFileParam { filePath = dir + "/x", fail = r => read = r });
            Frames();
            Assert.Equal(new[] { "fail", "complete" }, calls);
            // Reading a missing file still hands fail a response, with an errMsg and no data.
            Assert.Null(read.binData);
            Assert.NotNull(read.errMsg);
        }
    }
}
