/*
 * Exception type that only passes its message to the base Exception.
 */
using System;

public class EmptyOrNullBaysException : Exception
{
    public EmptyOrNullBaysException(string message) : base(message)
    {
    }
}
