/*
 * Exception for file reader failures; its three constructors pass the message and inner exception
 * straight to the base Exception.
 */
using System;

namespace GalviLia.FileIO.Readers
{
  public class FileReaderException : Exception
  {
    public FileReaderException() : base()
    {
    }

    public FileReaderException(string Message) : base(Message)
    {
    }

    public FileReaderException(string Message, Exception InnerException) : base(Message, InnerException)
    {
    }

  }

}
