/*
 * Exception types for JSON reading: InvalidJsonExeption has a fixed message and an optional inner
 * exception. EndOfJsonExeption marks input that ran out. InvalidCharExeption names the expected
 * and the found character.
 */
namespace Json
{
    using System;

    public class InvalidJsonExeption : Exception
    {
        public InvalidJsonExeption()
            : base("invalid JSON")
        {

        }
        public InvalidJsonExeption(Exception innerException)
            : base("invalid JSON", innerException)
        {

        }
    }

    public class EndOfJsonExeption : Exception
    {
    }

    public class InvalidCharExeption : Exception
    {
        public InvalidCharExeption(char validChar, char invalidChar)
            : base("'" + validChar + "' expected, but '" + invalidChar + "' found")
        {
        }
    }
}
