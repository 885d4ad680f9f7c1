/*
 * Runs a CustomerDatabase over a fresh SQLite file through one insert, update, query and delete
 * cycle. Each async call is blocked on through Wait, and the file is deleted at the end.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AppClient.Code.Data;
using AppClient.Code.Models;
using Xunit;

namespace AppClient001.Tests
{
    /// <summary>DbTest's CustomerDatabase on real SQLite, in a temporary file.</summary>
    public class CustomerDatabaseTests
    {
        [Fact]
        public void Saves_queries_updates_and_deletes_customers()
        {
            string path = Path.Combine(Path.GetTempPath(), "customers-" + Guid.NewGuid().ToString("N") + ".db3");
            var db = new CustomerDatabase(path);
            var ann = new CustomerItem { Name = "Ann", Age = 30 };
            // An insert reports one changed row and writes the new key back into Id, which the
            // update and delete below rely on.
            Assert.Equal(1, Wait(db.SaveItemAsync(ann)));
            Assert.Equal(1, Wait(db.SaveItemAsync(new CustomerItem { Name = "Ben", Age = 40 })));
            Assert.NotEqual(0, ann.Id);

            ann.Age = 31;
            // A nonzero Id makes this save an update, so the count below stays at two.
            Assert.Equal(1, Wait(db.SaveItemAsync(ann)));
            Assert.Equal(31, Wait(db.GetItemAsync(ann.Id)).Age);
            Assert.Equal(2, Wait(db.GetItemsAsync()).Count);
            Assert.Equal(2, Wait(db.GetItemsNotDoneAsync()).Count);

            Assert.Equal(1, Wait(db.DeleteItemAsync(ann)));
            Assert.Null(Wait(db.GetItemAsync(ann.Id)));
            Assert.Equal("Ben", Assert.Single(Wait(db.GetItemsAsync())).Name);
            File.Delete(path);
        }

        static T Wait<T>(Task<T> task) => task.Result;
    }
}
