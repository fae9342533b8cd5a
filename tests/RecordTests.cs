/*
 * Round-trips GameRecord through its XML file in a temporary folder that each test instance
 * creates in its constructor and deletes, with its contents, in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class RecordTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "record-" + Guid.NewGuid().ToString("N"));

        public RecordTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The record comes back from its XML file (SaveRecord writes "AA" into every s left empty).
        [Fact]
        public void SaveThenLoad_GivesTheRecordBack()
        {
            string file = Path.Combine(folder, "game.xml");
            GameRecord record = new GameRecord();
            record.ID[0] = 3;
            record.ID[9] = 42;
            record.s[1] = "Solar";
            // Only s[1] is set, so the rest of s shows what SaveRecord writes into empty entries.
            GameRecord.SaveRecord(record, file);

            GameRecord loaded = GameRecord.LoadRecord(file);

            Assert.Equal(record.ID, loaded.ID);
            Assert.Equal("Solar", loaded.s[1]);
            Assert.All(loaded.s.Where((s, i) => i != 1), s => Assert.Equal("AA", s));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not xml <GameRecord")]
        public void Load_MissingOrUnreadableFile_IsNull(string content)
        {
            string file = Path.Combine(folder, "game.xml");
            // The null row writes nothing, so the file is missing; both cases must give null
            // rather than throw.
            if (content != null)
            {
                File.WriteAllText(file, content);
            }
            Assert.Null(GameRecord.LoadRecord(file));
        }
    }
}
