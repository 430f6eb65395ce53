/*
 * Describes the Users entity: its table, its key, the fields a request can filter on, and DeptName
 * from its view.
 */
using System.Data;
using EntityLibrary;

namespace BusinessEntitys.Entitys
{
    /// <summary>
    /// Users table, and the DeptName of its view
    /// </summary>
    public class Users : CSqlEntityFactory
    {
        public Users()
        {
            this.TableName = "Users";
            // The key orders paged statements that have no OrderBy.
            this.KeyFields = new object[,] { { "UserID", SqlDbType.Int } };
            this.DataFields = new object[,] { { "UserID", SqlDbType.Int }, { "UserName", SqlDbType.NVarChar } };
            this.ViewFields = new object[,] { { "DeptName", SqlDbType.NVarChar } };
        }
    }
}
