/*
 * Exception that carries a caller-supplied trace string, exposed read-only through Trace; no
 * message is passed to the base.
 */
using System;

namespace ValtaVan.UILibrary.Exceptions
{
    public class HttpException : Exception
    {
        private readonly string _trace;

        public HttpException(string trace)
        {
            _trace = trace;
        }

        public string Trace => _trace;
    }
}
