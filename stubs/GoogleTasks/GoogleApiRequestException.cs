// Stands in for Google.GoogleApiRequestException of the old Google API client: a request the task service refused.
using System;

namespace Google
{
    public class GoogleApiRequestException : Exception
    {
        public GoogleApiRequestException(string message)
            : base(message)
        {
        }
    }
}
