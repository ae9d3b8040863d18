/*
 * Checks two things the app keeps on the device. First, the planet store is built from a catalog
 * saved in the local database, together with the finished quizzes of the current child only.
 * Second, the WAV serializer writes a recorded clip as 16-bit PCM. Each test runs inside
 * UnityMain.Run. The first writes all its database rows before PlanetStore.Instance is read. The
 * second starts the save coroutine and steps the engine once before it reads the file back byte by
 * byte.
 */
using System.IO;
using System.Linq;
using PeldaNor;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GlobeAndRecordingTests
    {
        /// <summary>
        /// The catalog holds one planet item with two details, ids 12 and 13, each with a single
        /// see-more link of type 3; the timestamp "7" and these ids are the values the assertions
        /// look for.
        /// </summary>
        const string PlanetCatalog = "{\"result\":{\"timestamp\":\"7\",\"planet\":[{\"content_id\":1,\"latitude\":41.9,\"longitude\":12.5,\"details\":["
            + "{\"content_id\":12,\"title\":\"Rome\",\"seeMoreLinks\":[{\"type\":3,\"link\":\"a.png\"}]},"
            + "{\"content_id\":13,\"title\":\"Tiber\",\"seeMoreLinks\":[{\"type\":3,\"link\":\"b.png\"}]}]}]}}";

        [Fact]
        public void PlanetStoreReadsTheSavedCatalogAndOnlyThisChildsFinishedQuizzes()
        {
            UnityMain.Run(() =>
            {
                // The language manager's prefab: the catalog parser takes the closing page's texts from it.
                PeldaNorPlayer.StartScenes.Register();
                var user = UserManagerStore.Instance.CurrentUser;
                int child = UserManagerStore.Instance.CurrentChild.ChildID;
                // The catalog is saved under the current user's country id; the assertions below
                // expect the store to be initialized from it as soon as Instance is read.
                DBManager.Instance.UpdatePlanetCatalog(user.CountryID, PlanetCatalog);
                DBManager.Instance.AddCompletedQuiz(child, 12);
                // Quiz 13 is finished by another child id (child + 1), so for the current child it
                // must stay unanswered while quiz 12 counts as answered.
                DBManager.Instance.AddCompletedQuiz(child + 1, 13);

                var store = Flux.PlanetStore.Instance;

                Assert.True(store.Initialized);
                Assert.Equal("7", store.PlanetInfo.timestamp);
                var item = store.PlanetInfo.planetItems.Single();
                Assert.Equal(new[] { 12 }, item.AnsweredItems.Keys);
                Assert.Equal(new[] { 13 }, item.UnAnsweredItems.Keys);
                // Both catalog links are type 3, so the trailing type 4 link on the unanswered
                // item is one the parser appends itself.
                Assert.Equal(4, item.UnAnsweredItems[13].linkList.Last().type);
            });
        }

        [Fact]
        public void RecordingIsSavedAsSixteenBitWavOfTheRecordedPartOnly()
        {
            UnityMain.Run(() =>
            {
                var recorder = new GameObject("Recorder").AddComponent<AudioRecorder>();
                // One second of mono audio at 8000 Hz, with every sample set to 0.5 by the next
                // call.
                var clip = AudioClip.Create("mic", 8000, 1, 8000, false);
                clip.SetData(Enumerable.Repeat(0.5f, 8000).ToArray(), 0);
                string path = Path.Combine(Application.persistentDataPath, "speech", "1." + AudioRecorder.RECORD_FILE_EXTENSION);

                // With 0.25 the test expects 2000 of the 8000 samples to be written; at two bytes
                // per 16-bit sample that is 4000 data bytes.
                var saved = recorder.StartCoroutine<bool>(WavSerializer.Save(path, clip, 0.25f));
                // A single engine step is expected to run the save coroutine to completion, since
                // its result is asserted right after.
                EngineHost.Step();

                Assert.True(saved.Value);
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    Assert.Equal("RIFF", new string(reader.ReadChars(4)));
                    // The RIFF size field counts the 36 header bytes that follow it before the
                    // data, plus the 4000 data bytes.
                    Assert.Equal(36 + 4000, reader.ReadInt32());
                    Assert.Equal("WAVEfmt ", new string(reader.ReadChars(8)));
                    // Skips the fmt chunk size (4 bytes) and the audio format (2 bytes), so the
                    // next value read is the channel count.
                    reader.ReadBytes(6);
                    Assert.Equal(1, reader.ReadInt16());
                    Assert.Equal(8000, reader.ReadInt32());
                    // Skips the byte rate (4 bytes) and block align (2 bytes) to reach bits per
                    // sample.
                    reader.ReadBytes(6);
                    Assert.Equal(16, reader.ReadInt16());
                    Assert.Equal("data", new string(reader.ReadChars(4)));
                    Assert.Equal(4000, reader.ReadInt32());
                    // The first sample, 0.5, is expected as 16383, which is 0.5 × 32767 = 16383.5
                    // with the fraction dropped.
                    Assert.Equal(16383, reader.ReadInt16());
                }
            });
        }
    }
}
