using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Parameter
    /// </summary>
    public class PreSetRevitParameter
    {
        /// <summary>
        /// Parameter
        /// </summary>
        public PreSetRevitParameter()
        {
            // ParameterValues starts empty. An empty list is what PreSet.IsWithoutValues treats as
            // a parameter with no stored values. XmlSerializer omits IsForSelectAllCategory from
            // the file when it equals its DefaultValue of false.
            ParameterValues = new List<PreSetRevitParameterValue>();
        }

        /// <summary>
        /// Parameter name
        /// </summary>
        public string ParameterName { get; set; }

        /// <summary>
        /// Parameter GUID
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Is parameter from type
        /// </summary>
        public bool? FromType { get; set; }

        /// <summary>
        /// Is parameter for select all categories
        /// </summary>
        [DefaultValue(false)]
        public bool IsForSelectAllCategory { get; set; }

        /// <summary>
        /// Parameter values
        /// </summary>
        public List<PreSetRevitParameterValue> ParameterValues { get; set; }
    }
}
