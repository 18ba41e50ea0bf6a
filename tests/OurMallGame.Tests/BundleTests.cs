/*
 * Checks BundleInfoDB's lookups against the server's bundle database. The asserts show that
 * database holds four files: idle, run and walk in initial-1.bun, and item-1.txt in level-2.bun.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace OurMallGame.Tests
{
	public class BundleTests : TestScene
	{
		[Fact]
		public void BundleInfoDbLooksUpByFileBundleNamesAndTags()
		{
			using (var server = ServerContent.Start(RunFolder, false))
			{
				var db = BundleInfoDB.Instance;
				db.SetupBundleInfoDb(Path.Combine(server.SiteFolder, GameServer.BundleInfoDbName));
				try
				{
					var walk = db.GetBundleInfoByFileName("Animations/walk.txt");
					Assert.Equal("initial-1.bun", walk.BundleName);
					// A file that is not in the database gives a record with id 0 rather than
					// null.
					Assert.Equal(0, db.GetBundleInfoByFileName("missing.txt").BundleInfoId);
					Assert.Equal(3, db.GetBundleInfoListByBundleName("initial-1.bun").Count);
					Assert.Equal(4, db.GetBundleInfoListByBundleNames(new List<string> { "initial-1.bun", "level-2.bun" }).Count);
					Assert.Equal("level-2.bun", db.GetBundleInfoByBundleName("level-2.bun").BundleName);

					Dictionary<string, BundleInfo> bundles, files;
					db.GetBundleInfosByNameList(new[] { "level-2.bun", "Animations/idle.txt" }, out bundles, out files);
					Assert.Equal("Items/item-1.txt", bundles["level-2.bun"].FileName);
					Assert.Equal("initial-1.bun", files["Animations/idle.txt"].BundleName);

					// "level-" tags match whole; others match inside the tags text.
					Assert.Single(db.GetBundleInfosByTag("level-2"));
					Assert.Empty(db.GetBundleInfosByTag("level-"));
					Assert.Equal(3, db.GetBundleInfosByTag("initial").Count);
					Assert.Equal(new[] { "Animations/idle.txt", "Animations/run.txt", "Animations/walk.txt" }, db.GetFileNamesByTags(new List<string> { "initial-bundle" }));
					// Raw query results come back as strings, so the count reads "4".
					Assert.Equal(new[] { "4" }, db.GetStringListByQuery(new List<string> { "select count(*) from bundle_info" }));
				}
				finally
				{
					db.CloseConnection();
				}
				// After CloseConnection a lookup still answers, with id 0 as for a missing file.
				Assert.Equal(0, db.GetBundleInfoByFileName("Items/item-1.txt").BundleInfoId);
			}
		}
	}
}
