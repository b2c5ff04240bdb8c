// Stand-in for the platform's Cloud.Public library: the form's parameters.
using System;
using System.Collections.Generic;

namespace Cloud.Public.Entity
{
    /// <summary>
    /// 表单参数：表单发送的字段和当前用户
    /// </summary>
    public class CloudParamEntity
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string UserName { get; set; }

        /// <summary>
        /// Sets a value that the form sends.
        /// </summary>
        public void Add(string name, string value)
        {
            values[name] = value;
        }

        /// <summary>
        /// The named value; its Value is null when the form did not send it.
        /// </summary>
        public CloudParameter Get(string name)
        {
            string value;
            values.TryGetValue(name, out value);
            return new CloudParameter(value);
        }

        /// <summary>
        /// True when the form sent the name.
        /// </summary>
        public bool CheckParameter(string name)
        {
            return values.ContainsKey(name);
        }
    }

    /// <summary>
    /// 一个表单参数
    /// </summary>
    public class CloudParameter
    {
        public CloudParameter(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public int AsInt32
        {
            get { return Convert.ToInt32(Value); }
        }
    }
}
