/*
 * Resolves an entity class from a namespace prefix and a class name, loading it from the assembly
 * named by the prefix's first segment, and returns a new instance.
 */
using System;
using System.Collections.Generic;

namespace EntityLibrary
{
    public class CEntityUtils
    {
        private static Dictionary<string, CEntityFactory> _entityList = null;
        /// <summary>
        /// 从数据中列表
        /// </summary>
        private static Dictionary<string, CEntityFactory> EntityList
        {
            get
            {
                if (_entityList == null)
                {
                    _entityList = new Dictionary<string, CEntityFactory>();
                }
                return _entityList;
            }
        }
         /// <summary>
        /// 创建实体类
        /// </summary>
        public static CEntityFactory CreateEntity(string entityPrefix,string entityName)
        {
            // With an empty prefix, "User" resolves to
            // "BusinessEntitys.Entitys.User,BusinessEntitys". Case is ignored, and a missing type
            // throws.
            entityPrefix = entityPrefix == string.Empty ? "BusinessEntitys.Entitys" : entityPrefix;
            Type type = Type.GetType(entityPrefix + "." + entityName + "," + entityPrefix.Split('.')[0],true,true);
            CEntityFactory result = (CEntityFactory)Activator.CreateInstance(type);
            return result;
        }
        
    }
}
