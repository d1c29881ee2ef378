/*
 * Exception whose message is the caller's text followed by the full type name and assembly name of
 * the given object. The second constructor also keeps an inner exception.
 */
using System;

namespace EllaTix
{
    public class MissingDataBaseAttribute : Exception
    {
        /// <summary>
        /// obj must not be null, because GetType on null throws a NullReferenceException before the
        /// base constructor runs.
        /// </summary>
        public MissingDataBaseAttribute(string message, object obj)
            :base(
                string.Format("{0} for Type {1} \r\n in Assembly {2}", 
                    message,
                    obj.GetType().FullName,
                    obj.GetType().Assembly.FullName
                ))
        {
        }

        public MissingDataBaseAttribute(string message, object obj, Exception innerException)
            : base(
                string.Format("{0} for Type {1} \r\n in Assembly {2}",
                    message,
                    obj.GetType().FullName,
                    obj.GetType().Assembly.FullName
                ), innerException)
        {
        }

    }
}
