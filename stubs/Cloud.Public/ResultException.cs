// Stand-in for the platform's Cloud.Public library: a message meant for the user.
using System;

namespace Cloud.Public
{
    public class ResultException : Exception
    {
        public ResultException(string message) : base(message)
        {
        }
    }
}
