/*
 * Checks the statement, parameters and name that GenerateSQL builds for the example Users entity
 * from a request element's attributes. Each test parses the XML, calls GenerateSQL on a fresh
 * entity and compares the statement with its spacing normalised; the last theory expects
 * attributes that carry extra SQL or unknown names to be refused.
 */
using System;
using System.Xml;
using System.Linq;
using System.Data;
using System.Collections;
using System.Text.RegularExpressions;
using EntityLibrary;
using Microsoft.Data.SqlClient;
using Xunit;

namespace EntityLibraryTests
{
    public class CSqlEntityFactoryTests
    {
        /// <summary>
        /// GenerateSQL of a new Users entity of the example, with the statement's spaces collapsed
        /// </summary>
        private static object[,] Generate(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            object[,] result = (object[,])CEntityUtils.CreateEntity(string.Empty, "Users").GenerateSQL(doc.DocumentElement);
            // Runs of spaces become one and the ends are trimmed, so expected strings need not
            // match the builder's spacing.
            result[0, 0] = Regex.Replace((string)result[0, 0], " +", " ").Trim();
            return result;
        }

        [Fact]
        public void GenerateSQLPagesConditionsInTheKeyOrder()
        {
            object[,] result = Generate("<Users UserName=\"tom\" PageSize=\"10\" PageIndex=\"2\"/>");
            // Page 2 of 10: the inner query takes the top 20 rows in key order, the middle one the
            // last 10 by reversing that order, and the outer one restores it.
            Assert.Equal("select * from (select top 10 * from (select top 20 * from Users where 1=1 and UserName=@UserName order by UserID) t1 order by UserID desc) t2 order by UserID", result[0, 0]);
            SqlParameter param = Assert.IsType<SqlParameter>(Assert.Single((ArrayList)result[0, 1]));
            Assert.Equal(("@UserName", SqlDbType.NVarChar, (object)"tom"), (param.ParameterName, param.SqlDbType, param.Value));
            Assert.Equal("Users", result[0, 2]);
        }

        [Fact]
        public void GenerateSQLTakesDataAndViewFieldsFromTheView()
        {
            object[,] result = Generate("<Users ViewName=\"vUsers\" userid=\"5\" DeptName=\"IT\" Unknown=\"x\"/>");
            // Each condition is inserted right after 1=1, so the later one comes first and the
            // parameters stay in the order they were added; Unknown adds nothing, and the
            // lower-case userid keeps its spelling but gets the Int type.
            Assert.Equal("select * from vUsers where 1=1 and DeptName=@DeptName and userid=@userid", result[0, 0]);
            Assert.Equal(new[] { SqlDbType.Int, SqlDbType.NVarChar }, ((ArrayList)result[0, 1]).Cast<SqlParameter>().Select(p => p.SqlDbType));
            Assert.Equal("vUsers", result[0, 2]);
        }

        [Fact]
        public void GenerateSQLSetsColumnsGroupingAndOrder()
        {
            object[,] result = Generate("<Users UserName=\"tom\" NeedItem=\"DeptName,count(*)\" GroupBy=\"DeptName\" OrderBy=\"DeptName\"/>");
            Assert.Equal("select DeptName,count(*) from Users where 1=1 and UserName=@UserName group by DeptName order by DeptName", result[0, 0]);
        }

        [Fact]
        public void GenerateSQLPagesTheLastPageInTheGivenOrder()
        {
            object[,] result = Generate("<Users OrderBy=\"UserName desc, DeptName asc, UserID\" PageSize=\"10\" PageIndex=\"3\" LastPageSize=\"5\"/>");
            // Page 3 with a last page of 5: inner top 30, middle top 5 instead of 10; the reversed
            // order flips desc to asc and asc to desc, adds desc to UserID, and joins items
            // without spaces.
            Assert.Equal("select * from (select top 5 * from (select top 30 * from Users where 1=1 order by UserName desc, DeptName asc, UserID) t1 order by UserName asc,DeptName desc,UserID desc) t2 order by UserName desc, DeptName asc, UserID", result[0, 0]);
        }

        [Theory]
        [InlineData("<Users NeedItem=\"* from Users;delete from Users\"/>")]
        [InlineData("<Users GroupBy=\"DeptName union select 1\"/>")]
        [InlineData("<Users OrderBy=\"1;EXEC xp_cmdshell 'dir'\"/>")]
        [InlineData("<Users OrderBy=\"Unknown\"/>")]
        [InlineData("<Users ViewName=\"Users View\"/>")]
        public void GenerateSQLRefusesStatementsInViewColumnsGroupingAndOrder(string xml)
        {
            // Assert.Throws demands exactly Exception, so an exception of a derived type fails the
            // test.
            Assert.Throws<Exception>(() => Generate(xml));
        }
    }
}
