/*
 * An exception that carries an HTTP status code with its message; the code is set only in the
 * constructor.
 */
using System;
using System.Net;

namespace VelraNia.Mobile.WebApi
{
    public class CSResponseException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public CSResponseException(string message, HttpStatusCode status) : base(message)
        {
            StatusCode = status;
        }
    }
}
