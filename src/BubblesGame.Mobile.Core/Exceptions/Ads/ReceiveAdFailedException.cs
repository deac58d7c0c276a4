/*
 * Exception that only passes its message on to the base Exception.
 */
using System;

namespace BubblesGame.Mobile.Core.Exceptions.Ads
{
    public class ReceiveAdFailedException : Exception
    {
        public ReceiveAdFailedException(string message) : base(message)
        {
        }
    }
}
