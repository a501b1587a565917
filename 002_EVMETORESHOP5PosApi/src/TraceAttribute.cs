/*
 * Attribute that carries a single settable TraceLevel value in a backing field.
 */
using System;

namespace EVMETOR.ESHOP5.PosApi
{
    public class TraceAttribute : Attribute
    {
        private TraceLevel _level;
        /// <summary>
        /// 跟踪等级
        /// </summary>
        public TraceLevel TraceLevel
        {
            get { return _level; }
            set { _level = value; }
        }
    }
}
