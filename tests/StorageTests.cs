/*
 * Checks key-value storage: sync set and get, removal through the sync and option calls, storage
 * info, and typed accessors that share one key space with PlayerPrefs. Option results are read
 * only after frames are pumped.
 */
using HostStandIn;
using Xunit;

namespace IXBERO.Tests
{
    public class StorageTests : HostTest
    {
        [Fact]
        public void KeyValueStorageKeepsJsonAndRemoves()
        {
            // Values are stored as JSON text, so an int array reads back as "[3,4]", and a removed
            // key reads back as the empty string.
            KS.SetStorageSync("level", new[] { 3, 4 });
            Assert.Equal("[3,4]", KS.GetStorageSync("level"));
            KS.RemoveStorageSync("level");
            Assert.Equal("", KS.GetStorageSync("level"));

            KS.SetStorageSync("coins", 5);
            Assert.Equal("5", KS.GetStorageSync("coins"));
            string removed = null, failed = null;
            KS.RemoveStorage(new RemoveStorageOption { key = "coins", success = r => removed = r.errMsg });
            // An empty key takes the fail path.
            KS.RemoveStorage(new RemoveStorageOption { key = "", fail = r => failed = r.errMsg });
            Frames();
            Assert.NotNull(removed);
            Assert.NotNull(failed);
            Assert.Equal("", KS.GetStorageSync("coins"));
        }

        [Fact]
        public void StorageInfoListsKeysAndSizes()
        {
            KS.SetStorageSync("info", "x");
            GetStorageInfoSyncOption info = KS.GetStorageInfoSync();
            Assert.Contains("info", info.keys);
            // Once a key exists, currentSize must be positive and below limitSize.
            Assert.True(info.currentSize > 0 && info.currentSize < info.limitSize);
            GetStorageInfoSuccessCallbackOption got = null;
            KS.GetStorageInfo(new GetStorageInfoOption { success = r => got = r });
            Frames();
            Assert.Contains("info", got.keys);
        }

        [Fact]
        public void TypedStorageAndPlayerPrefsShareOneKeySpace()
        {
            KS.StorageSetIntSync("lives", 3);
            KS.StorageSetFloatSync("speed", 1.5f);
            KS.StorageSetStringSync("name", "ann");
            Assert.Equal(3, KS.StorageGetIntSync("lives", 0));
            Assert.Equal(1.5f, KS.StorageGetFloatSync("speed", 0));
            Assert.Equal("ann", KS.StorageGetStringSync("name", ""));
            KS.StorageDeleteKeySync("lives");
            Assert.False(KS.StorageHasKeySync("lives"));
            // After the delete, the default 9 that is passed in comes back.
            Assert.Equal(9, KS.StorageGetIntSync("lives", 9));

            PlayerPrefs.SetInt("best", 7);
            PlayerPrefs.SetFloat("volume", 0.5f);
            PlayerPrefs.SetString("hero", "kit");
            // An int written through PlayerPrefs reads back through the KS typed getter, which is
            // what shows the shared key space.
            Assert.Equal(7, KS.StorageGetIntSync("best", 0));
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("volume"));
            Assert.Equal("kit", PlayerPrefs.GetString("hero"));
            Assert.True(PlayerPrefs.HasKey("best"));
            PlayerPrefs.DeleteKey("hero");
            Assert.Equal("none", PlayerPrefs.GetString("hero", "none"));
            PlayerPrefs.Save();
            // DeleteAll also clears keys set through KS, so the earlier "name" is gone and "best"
            // reads as the default 0.
            PlayerPrefs.DeleteAll();
            Assert.Equal(0, PlayerPrefs.GetInt("best"));
            Assert.False(KS.StorageHasKeySync("name"));
        }
    }
}
