/*
 * Turns the attributes of one XML node into a parameterized select over a table or view, with
 * paging, grouping and ordering, for subclasses that describe their columns in the KeyFields,
 * DataFields and ViewFields arrays. GenerateSQL resets per-call state and checks column lists
 * through checkDbField and isDbField. It passes each attribute that names a known column to a
 * GenerateSQL method on the CFactory type through reflection, then calls GeneratePage on that
 * type. Both reflected calls grow the shared SQL builder and DBparams list, so CFactory and
 * KeyFields must be set first.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.Collections;
using CommonLibrary;
using System.Reflection;
using System.Text.RegularExpressions;

namespace  EntityLibrary
{
    /// <summary>
    /// DB Entity Factory Class
    /// </summary>
    public abstract class CEntityFactory : IDisposable
    {
        protected enum InsertPosition
        {
            InsertBefore,
            InsertAfter
        }
        /// <summary>
        /// The reflected GenerateSQL and GeneratePage are looked up on this type and invoked with
        /// this instance as target; if it is left null, GenerateSQL throws when it reaches
        /// GeneratePage.
        /// </summary>
        private Type _CFactory = null;
        private string _TableName = string.Empty;
        private string _ViewName = string.Empty;
        private string _OrderBy = string.Empty;
        /// <summary>
        /// 主键字段 数组开始
        /// </summary>
        private object[,] _KeyFields = new object[0, 0];
        /// <summary>
        /// 业务数据库字段 数组
        /// </summary>
        private object[,] _DataFields = new object[0, 0];
        /// <summary>
        /// 视图字段 数组
        /// </summary>
        private object[,] _ViewFields = new object[0, 0];
        private bool _NeedIdentity = false;
        private CommandType _commandType = CommandType.Text;
        private DbClientType _DbClientType = DbClientType.SqlClient;
        private int _PageIndex = 1;
        private int _PageSize = 0;
        private int _LastPageSize = 0;
        /// <summary>
        /// Cleared rather than replaced at the start of each GenerateSQL, so a list returned by an
        /// earlier call is emptied by the next call.
        /// </summary>
        private ArrayList DBparams = null;
        private StringBuilder SQL = null;

        protected CEntityFactory(DbClientType _type)
        {
            this._DbClientType = _type;
        }
        public CEntityFactory()
        {

        }
        #region 属性
        public Type CFactory
        {
            set { this._CFactory = value; }
        }
        public string TableName
        {
            get { return this._TableName; }
            set { this._TableName = value; }
        }
        public string ViewName
        {
            get { return this._ViewName; }
            set { this._ViewName = value; }
        }
        public string OrderBy
        {
            get { return _OrderBy; }
            // The setter stores the prefix, so assigning "Name desc" reads back as " order by Name
            // desc"; the value stays set across GenerateSQL calls.
            set { this._OrderBy = " order by " + value; }
        }
        public int PageSize
        {
            get { return _PageSize; }
        }
        public int LastPageSize
        {
            get { return _LastPageSize; }
        }
        public int PageIndex
        {
            get { return this._PageIndex; }
        }
        public object[,] KeyFields
        {
            get { return this._KeyFields; }
            set { this._KeyFields = value; }
        }
        public object[,] DataFields
        {
            get { return this._DataFields; }
            set { this._DataFields = value; }
        }
        public object[,] ViewFields
        {
            get { return this._ViewFields; }
            set { this._ViewFields = value; }
        }
        public bool NeedIdentity
        {
            get { return this._NeedIdentity; }
            set { this._NeedIdentity = value; }
        }
        public CommandType commandType
        {
            get { return _commandType; }
        }
        #endregion
        #region XmlNode to Sql
        /// <summary>
        /// 生成对应的SQL语句
        /// </summary>
        /// <param name="node">Xml节点</param>
        /// <returns>SQL语句</returns>
        public virtual object GenerateSQL(XmlNode node)
        {
            object field;
            string source;
            if (node.Attributes["ViewName"] != null)
            {
                // Only word characters and dots pass, so dbo.Orders is accepted while spaces,
                // brackets or quotes throw before the name reaches the statement.
                if (!Regex.IsMatch(node.Attributes["ViewName"].Value, @"^[\w.]+$"))
                    throw new Exception("unhandled message");
                this.ViewName = node.Attributes["ViewName"].Value;
            }
            // A non-empty ViewName wins over TableName, including one left by an earlier node.
            source = (this.ViewName != string.Empty) ? this.ViewName : this.TableName;
            // The always-true condition gives appended conditions a where clause to extend.
            this.SQL = new StringBuilder("select * from " + source + " where 1=1 ");
            if (this.DBparams == null)
                this.DBparams = new ArrayList();
            else
                this.DBparams.Clear();
            this._PageIndex = 1;
            this._PageSize = 0;
            this._LastPageSize = 0;
            this._OrderBy = (this.OrderBy == string.Empty) ? string.Empty : this.OrderBy;
            // Names match case-insensitively, and int.Parse throws on non-numeric paging values.
            // Attributes that are neither control names nor known columns are skipped.
            foreach (XmlAttribute xmlAttr in node.Attributes)
            {
                if (xmlAttr.Name.ToLower() == "pagesize")
                {
                    this._PageSize = int.Parse(xmlAttr.Value);
                    continue;
                }

                if (xmlAttr.Name.ToLower() == "lastpagesize")
                {
                    this._LastPageSize = int.Parse(xmlAttr.Value);
                    continue;
                }

                if (xmlAttr.Name.ToLower() == "pageindex")
                {
                    this._PageIndex = int.Parse(xmlAttr.Value);
                    continue;
                }

                if (xmlAttr.Name.ToLower() == "needitem")
                {
                    // The list is validated before it replaces the asterisk, so
                    // needitem="count(*)" turns "select * from T" into "select count(*) from T".
                    checkDbField(xmlAttr.Value);
                    SQL.Replace("*", xmlAttr.Value);
                    continue;
                }

                  if (xmlAttr.Name.ToLower() == "groupby")
                {
                    checkDbField(xmlAttr.Value);
                    SQL.Append(" group by " + xmlAttr.Value);
                    continue;
                }

                if (xmlAttr.Name.ToLower() == "orderby")
                {
                     checkDbField(xmlAttr.Value);
                    OrderBy = xmlAttr.Value;
                    continue;
                }
                // Any other attribute is a column filter; column 1 of its DataFields or ViewFields
                // row goes to the reflected GenerateSQL with the attribute, parameters and
                // builder.
                field = isDbField(xmlAttr.Name);
                if (field == null) continue;
                _CFactory.InvokeMember("GenerateSQL", BindingFlags.InvokeMethod, null, this, new object[] { xmlAttr, (field as Object[])[1], this.DBparams, this.SQL });
            }
            // 生成分页
            _CFactory.InvokeMember("GeneratePage", BindingFlags.InvokeMethod, null, this, new object[] { _PageIndex, _PageSize, _LastPageSize, _OrderBy, KeyFields.GetValue(0, 0).ToString(), SQL });
            // 返回SQL语句
            object[,] SQLArgObj = new object[1, 3];
            // GeneratePage has just received the first KeyFields cell as a string, so KeyFields
            // needs at least one row. The result is one row: statement text, parameter list, and
            // the table or view name used.
            SQLArgObj[0, 0] = SQL.ToString();
            SQLArgObj[0, 1] = this.DBparams;
            SQLArgObj[0, 2] = source;
            return SQLArgObj;
        }
        /// <summary>
        /// 是否数据库字段
        /// </summary>
        /// <param name="FieldName">字段名</param>
        private object isDbField(string FieldName)
        {
            // Column 0 is compared case-insensitively, and a hit pairs the stored name with column
            // 1.
            object result = null;
            for (int i = 0; i < _DataFields.GetLength(0); i++)
            {
                if (_DataFields.GetValue(i, 0).ToString().ToLower() == FieldName.ToLower())
                {
                    result = new object[] { _DataFields.GetValue(i, 0), _DataFields.GetValue(i, 1) };
                    break;
                }
            }
            // This loop runs even after a DataFields hit, so a name in both arrays resolves to its
            // ViewFields entry.
            for (int i = 0; i < _ViewFields.GetLength(0); i++)
            {
                if (_ViewFields.GetValue(i, 0).ToString().ToLower() == FieldName.ToLower())
                {
                    result = new object[] { _ViewFields.GetValue(i, 0), _ViewFields.GetValue(i, 1) };
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 防止SQL注入: each item must be a field, * or a function of one, with asc or desc
        /// </summary>
        private void checkDbField(string FieldValue)
        {
            // Keywords match only as whole words in any case, so "DELETE" throws while a column
            // named "deleted" passes.
            string[] IllegalSQL = {
                                   "select",
                                   "update",
                                   "insert",
                                   "delete",
                                   "exec",
                                   "truncate",
                                   "declare",
                                   "union"
															};
            foreach (string sql in IllegalSQL)
            {
                if (Regex.IsMatch(FieldValue, @"\b" + sql + @"\b", RegexOptions.IgnoreCase))
                    throw new Exception("unhandled message");
            }
            // Each comma-separated item must be a word or *, optionally inside one function call
            // and followed by asc or desc. "count(*) desc, Name" passes when Name is a known
            // field, while "t.Name" or "Name + 1" throws.
            foreach (string item in FieldValue.Split(','))
            {
                Match field = Regex.Match(item, @"^\s*(\w+\s*\(\s*(?<name>\*|\w+)\s*\)|(?<name>\*|\w+))(\s+(asc|desc))?\s*$", RegexOptions.IgnoreCase);
                if (!field.Success || (field.Groups["name"].Value != "*" && isDbField(field.Groups["name"].Value) == null))
                    throw new Exception("unhandled message");
            }
        }
        #endregion
        /// <summary>
        /// 对XML节点进行重组
        /// </summary>
        /// <param name="node">XML底层数据包</param>
        public virtual void ComposeXml(XmlNode node)
        {
        }
        protected void InsertXmlNode(XmlNode newChild, XmlNode refChild, InsertPosition position)
        {
            switch (refChild.ParentNode.NodeType)
            {
                // A document holds one root element, so the root keeps its name but is emptied,
                // including attributes, and wraps its own clone plus newChild: <R a='1'><x/></R>
                // with InsertBefore becomes <R><new/><R a='1'><x/></R></R>.
                case XmlNodeType.Document:
                    XmlNode mChild = refChild.Clone();
                    refChild.RemoveAll();
                    refChild.AppendChild(mChild);
                    if (position == InsertPosition.InsertBefore)
                        refChild.InsertBefore(newChild, mChild);
                    if (position == InsertPosition.InsertAfter)
                        refChild.InsertAfter(newChild, mChild);
                    break;
                case XmlNodeType.Element:
                    if (position == InsertPosition.InsertBefore)
                        refChild.ParentNode.InsertBefore(newChild, refChild);
                    if (position == InsertPosition.InsertAfter)
                        refChild.ParentNode.InsertAfter(newChild, refChild);
                    break;
                default:
                    break;
            }
        }
        #region IDisposable Members

        /// <summary>
        /// A later GenerateSQL recreates both the builder and the list, so the instance stays
        /// usable.
        /// </summary>
        public void Dispose()
        {
            if (this.SQL != null)
                this.SQL.Length = 0;
            this.SQL = null;
            this.DBparams = null;
        }

        #endregion
    }
}
