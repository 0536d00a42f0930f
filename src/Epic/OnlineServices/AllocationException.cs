/*
 * Common base for the allocation errors below; it only passes the message on.
 */
using System;

namespace Epic.OnlineServices
{
    internal class AllocationException : Exception
    {
        public AllocationException(string message) : base(message)
        {
        }
    }
}
