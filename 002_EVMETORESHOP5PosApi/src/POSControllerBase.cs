/*
 * Base class for the POS Web API controllers, giving each one a resolved JSON serializer and the
 * shared PosServiceBll instance. Its helpers read the raw request body, headers such as posId and
 * operId, compact date strings, and Base64 binary-serialized DataTable or DataSet values, and they
 * flatten a JObject into a dictionary. Binary deserialization goes through a nested binder that
 * accepts only types from a few framework assemblies and rejects delegates.
 */
using JalviNo.eShop.FrameWorkLib.Components;
using JalviNo.eShop.FrameWorkLib.Serializing;
using EVMETOR.ISHOP4.WEBSERVICE;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json.Linq;
namespace EVMETOR.ESHOP5.PosApi
{
    public class POSControllerBase : ApiController
    {
        protected IJsonSerializer serializer;
        protected PosServiceBll bll;
        public POSControllerBase()
        {
            serializer = ObjectContainer.Resolve<IJsonSerializer>();
            bll = PosServiceBll.PosService;
        }
        protected string Before()
        {
            // Waits on the async read and decodes the whole body as UTF-8.
            var stream = this.Request.Content.ReadAsStreamAsync().Result;
            var sr = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8);
            var json = sr.ReadToEnd();
            return json;
        }

        protected string MapPath(string path)
        {
            return HttpContext.Current.Server.MapPath(path);
        }

        protected T GetPostData<T>() where T : class
        {
            var json = Before();
            // The as-cast gives null instead of throwing when the deserialized object is not a T.
            var obj = serializer.Deserialize(json, typeof(T));
            return obj as T;
        }

        /// <summary>
        /// 获取pos机id
        /// </summary>
        /// <returns></returns>
        protected string GetPosId()
        {
            return GetHeader("posId");
        }

        protected DateTime ParseDateTime(string content)
        {
            // Expects exactly fourteen digits in yyyyMMddHHmmss form; any other text throws
            // FormatException.
            return DateTime.ParseExact(content, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
        }

        protected DateTime? ParseNullableDateTime(string content)
        {
            // Null or empty text maps to null, while other malformed text still throws from
            // ParseDateTime.
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
           return ParseDateTime(content);
        }

        /// <summary>
        /// Handles only DataTable and DataSet. Any other T, an empty string, bad Base64 or a type
        /// the binder rejects all return default(T), which is null for these two types.
        /// </summary>
        protected T ConvertTODTOrDS<T>(string str)
        {
            try
            {
                if (typeof(T) == typeof(DataTable) ||typeof(T)==typeof(DataSet))
                {
                    if(string.IsNullOrEmpty(str))
                    {
                        return default(T);
                    }
                    var byteData = Convert.FromBase64String(str);
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new DataSerializationBinder();
                    using (var stream = new System.IO.MemoryStream(byteData))
                    {
                        var obj = formatter.Deserialize(stream);
                        return (T)obj;
                    }
                }
                return default(T);
            }catch(Exception)
            {
                return default(T);
            }
        }

        protected string GetHeader(string key)
        {
            IEnumerable<string> values = null;
            if (Request.Headers.TryGetValues(key, out values))
            {
                // Returns only the first value of a repeated header; a missing header gives null.
                return values.First();
            }
            return null;
        }

        protected string GetOperId()
        {
            return GetHeader("operId");
        }
        

        /// <summary>
        /// 将查询参数格式化为字典
        /// </summary>
        protected virtual Dictionary<string, object> CreateQueryParamDic(JObject data)
        {
            var dic = new Dictionary<string, object>();
            if (data == null)
            {
                return dic;
            }
            foreach (JProperty jp in data.Properties())
            {
                // Values stay as JToken objects and are not converted to CLR types. JObject
                // property names are unique, so Add never meets a duplicate key.
                dic.Add(jp.Name, jp.Value);
            }
            return dic;
        }

        /// <summary>
        /// 仅允许反序列化框架中的数据类型
        /// </summary>
        private sealed class DataSerializationBinder : SerializationBinder
        {
            private static readonly string[] AllowedAssemblies = { "mscorlib", "System", "System.Data", "System.Xml" };

            /// <summary>
            /// Compares only the short assembly name, so version and culture are ignored. A type
            /// that cannot be loaded throws, because throwOnError is true.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var name = new AssemblyName(assemblyName).Name;
                if (!AllowedAssemblies.Contains(name))
                {
                    throw new SerializationException("不允许的类型: " + typeName);
                }
                var type = Type.GetType(typeName + ", " + assemblyName, true);
                if (typeof(Delegate).IsAssignableFrom(type))
                {
                    throw new SerializationException("不允许的类型: " + typeName);
                }
                return type;
            }
        }

    }
}
