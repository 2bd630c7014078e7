/*
 * Defines two exception types that carry only a message. Neither derives from the other, so a
 * catch for one does not catch the other.
 */
using System;

namespace Performance.DtoModels
{
    /// <summary>
    /// 业务异常，返回给调用方
    /// </summary>
    public class PerformanceException : Exception
    {
        public PerformanceException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 登录令牌异常
    /// </summary>
    public class PerformanceTokenErrorException : Exception
    {
        public PerformanceTokenErrorException(string message) : base(message)
        {
        }
    }
}
