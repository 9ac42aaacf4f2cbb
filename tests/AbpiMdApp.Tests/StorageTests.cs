/*
 * Covers DataSerializer storage in a temporary folder: listing newest first, the count and owner
 * filters, and removal, along with TrendRemover and the PWV lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AbpiMdApp.Tests
{
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// Each instance uses its own folder; Dispose checks that it exists because only the
        /// storage test creates it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralvinex-storage-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StoredObjectsAreListedNewestFirstLoadedAndRemoved()
        {
            var older = new InstitutionData { Title = "Older clinic", Phone = "01 234" };
            var newer = new InstitutionData { Title = "Newer clinic" };
            Guid olderId = Guid.NewGuid();
            Guid newerId = Guid.NewGuid();

            DataSerializer.SaveObject(older, olderId, "doctor@example.org", folder);
            // The pause keeps the two saves apart in time, which the newest-first order relies on.
            Thread.Sleep(20);
            DataSerializer.SaveObject(newer, newerId, "doctor@example.org", folder);

            var listed = DataSerializer.LoadFiles<InstitutionData>(path: folder, ownerId: "doctor@example.org").ToList();
            Assert.Equal(new[] { "Newer clinic", "Older clinic" }, listed.Select(i => i.Title));
            Assert.Equal("01 234", listed[1].Phone);
            // count limits the listing to one object, and a different owner sees none of them.
            Assert.Single(DataSerializer.LoadFiles<InstitutionData>(path: folder, ownerId: "doctor@example.org", count: 1));
            Assert.Empty(DataSerializer.LoadFiles<InstitutionData>(path: folder, ownerId: "nurse@example.org"));

            // Without an owner, the object's existing file is found in its owner's folder.
            DataSerializer.RemoveObject(older, olderId, "", folder);
            Assert.Equal(new[] { "Newer clinic" }, DataSerializer.LoadFiles<InstitutionData>(path: folder, ownerId: "doctor@example.org").Select(i => i.Title));
        }

        [Fact]
        public void LinearTrendIsRemoved()
        {
            var data = Enumerable.Range(0, 9).Select(i => 100 + 2.5 * i + (i % 2 == 0 ? 1 : -1)).ToList();

            var result = TrendRemover.RemoveTrend(data);

            Assert.Equal(data.Count, result.Count);
            Assert.Equal(0.0, result.Average(), 9);
            Assert.True(result.All(v => Math.Abs(Math.Abs(v) - 1) < 0.2));
        }

        [Fact]
        public void PwvLockStaysShutWithoutTheDongle()
        {
            // With no USB dongle attached, the PWV lock must refuse.
            Assert.False(Locks.CheckCredentials(Locks.LockType.PWV_USB));
        }
    }
}
