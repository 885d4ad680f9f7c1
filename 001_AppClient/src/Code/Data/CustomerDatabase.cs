using AppClient.Code.Models;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AppClient.Code.Data
{
    public class CustomerDatabase
    {
        static CustomerDatabase db;

        /// <summary>
        /// The instance is created on first access, using a platform IFileHelper registered with
        /// DependencyService.
        /// </summary>
        public static CustomerDatabase DB
        {
            get
            {
                if (db == null)
                {
                    var path = DependencyService.Get<IFileHelper>().GetLocalFilePath("CustomersSQLite.db3");
                    db = new CustomerDatabase(path);
                }
                return db;
            }
        }

        private readonly SQLiteAsyncConnection database;

        public CustomerDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // This blocks until the Customers table exists, so the first access to DB waits on
            // disk work.
            database.CreateTableAsync<CustomerItem>().Wait();
        }

        public Task<List<CustomerItem>> GetItemsAsync()
        {                
            //the return needs to be a Task.
            return database.Table<CustomerItem>().ToListAsync();
        }

        public Task<List<CustomerItem>> GetItemsNotDoneAsync()
        {
            // Returns every row with no filter. The literal table name must match CustomerItem's
            // mapped table.
            return database.QueryAsync<CustomerItem>("SELECT * FROM Customers ");
        }

        /// <summary>
        /// Yields null when no row has this id.
        /// </summary>
        public Task<CustomerItem> GetItemAsync(int id)
        {
            //you can return single items by passing the Primary key.
            return database.Table<CustomerItem>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(CustomerItem item)
        {
            //This helps if you want to do inserts and updates.
            if (item.Id != 0)
            {
                return database.UpdateAsync(item);
            }
            else {
                return database.InsertAsync(item);
            }
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public Task<int> DeleteItemAsync(CustomerItem item)
        {
            //This one simply lets us delete an item.
            return database.DeleteAsync(item);
        }
    }
}
