/*
 * Loads the XML given as the first argument, creates the entity named by its root element, and
 * prints the statement GenerateSQL builds, then each parameter's name, type and value, then the
 * table or view name.
 */
using System;
using System.Xml;
using System.Collections;
using EntityLibrary;
using Microsoft.Data.SqlClient;

namespace BusinessEntitys
{
    /// <summary>
    /// Prints what GenerateSQL makes of the XML request node given as the argument
    /// </summary>
    public class CProgram
    {
        public static void Main(string[] args)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(args[0]);
            // The root element's name picks the entity class, and the using block disposes it.
            using (CEntityFactory entity = CEntityUtils.CreateEntity(string.Empty, doc.DocumentElement.Name))
            {
                object[,] result = (object[,])entity.GenerateSQL(doc.DocumentElement);
                Console.WriteLine(result[0, 0]);
                foreach (SqlParameter param in (ArrayList)result[0, 1])
                    Console.WriteLine(param.ParameterName + " " + param.SqlDbType + " " + param.Value);
                Console.WriteLine(result[0, 2]);
            }
        }
    }
}
