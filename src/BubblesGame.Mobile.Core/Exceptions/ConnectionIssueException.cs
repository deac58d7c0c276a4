/*
 * An exception with no message or extra data, recognized only by its type.
 */
using System;

namespace BubblesGame.Mobile.Core.Exceptions
{
    public class ConnectionIssueException : Exception
    {
        public ConnectionIssueException() : base()
        {
        }
    }
}
