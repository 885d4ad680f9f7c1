/*
 * Maps a sqlite-net row in the Customers table, whose Id the database assigns on insert.
 */
using SQLite;

namespace AppClient.Code.Models
{
    [Table("Customers")]
    public class CustomerItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }
}
