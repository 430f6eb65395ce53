using System.Data;
using System.Text;
using System.Xml;
using System.Collections;
using CommonLibrary;
using Microsoft.Data.SqlClient;

namespace EntityLibrary
{
    /// <summary>
    /// SQL Server Entity Factory Class
    /// </summary>
    public abstract class CSqlEntityFactory : CEntityFactory
    {
        public CSqlEntityFactory()
            : base(DbClientType.SqlClient)
        {
            this.CFactory = typeof(CSqlEntityFactory);
        }
        /// <summary>
        /// Puts the condition of a field after 1=1 and adds its parameter
        /// </summary>
        /// <param name="attr">attribute that names the field</param>
        /// <param name="fieldType">the field's SqlDbType</param>
        /// <param name="dbParams">parameters of the statement</param>
        /// <param name="sql">the statement</param>
        public void GenerateSQL(XmlAttribute attr, object fieldType, ArrayList dbParams, StringBuilder sql)
        {
            sql.Replace("1=1", "1=1 and " + attr.Name + "=@" + attr.Name);
            SqlParameter param = new SqlParameter("@" + attr.Name, (SqlDbType)fieldType);
            param.Value = attr.Value;
            dbParams.Add(param);
        }
        /// <summary>
        /// Pages the statement with TOP, or only orders it when pageSize is 0
        /// </summary>
        /// <param name="pageIndex">page, from 1</param>
        /// <param name="pageSize">rows of a page</param>
        /// <param name="lastPageSize">rows of a last page that is not full, else 0</param>
        /// <param name="orderBy">empty or " order by ..."</param>
        /// <param name="keyField">order where orderBy is empty</param>
        /// <param name="sql">the statement</param>
        public void GeneratePage(int pageIndex, int pageSize, int lastPageSize, string orderBy, string keyField, StringBuilder sql)
        {
            if (pageSize <= 0)
            {
                sql.Append(orderBy);
                return;
            }
            string order = (orderBy == string.Empty) ? " order by " + keyField : orderBy;
            sql.Replace("select ", "select top " + (pageIndex * pageSize) + " ", 0, 7);
            sql.Insert(0, "select * from (select top " + (lastPageSize > 0 ? lastPageSize : pageSize) + " * from (");
            sql.Append(order + ") t1" + this.ReverseOrder(order) + ") t2" + order);
        }
        /// <summary>
        /// Turns asc, or no direction, into desc and desc into asc
        /// </summary>
        private string ReverseOrder(string order)
        {
            string[] items = order.Substring(" order by ".Length).Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i].Trim();
                if (item.ToLower().EndsWith(" desc"))
                    items[i] = item.Substring(0, item.Length - 5) + " asc";
                else if (item.ToLower().EndsWith(" asc"))
                    items[i] = item.Substring(0, item.Length - 4) + " desc";
                else
                    items[i] = item + " desc";
            }
            return " order by " + string.Join(",", items);
        }
    }
}
