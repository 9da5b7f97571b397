/*
 * Logging contract with separate calls for information, errors and exceptions.
 */
using System;

namespace CYTELOR.Interface
{
    /// <summary>
    /// 日志
    /// </summary>
    public interface ILogger
    {
        void WriteInformation(string message);

        void WriteError(string message);

        void WriteException(Exception exception);
    }
}
