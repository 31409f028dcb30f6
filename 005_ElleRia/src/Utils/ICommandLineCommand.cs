/*
 * Runnable command contract with text input, output and error streams and an integer result, plus
 * an adapter that fills an object's defaults, applies argument strings and validates it.
 */
using System;
using System.IO;

namespace ElleRia.Utils
{
    public interface ICommandLineCommand : IRunnableCommand
    {
        TextReader Input { get; set; }
        TextWriter Output { get; set; }
        TextWriter Error { get; set; }

        int GetResultAsInt();
    }

    public interface IArgumentsToObjectPropertiesAdapter
    {
        void SetDefaultValues(object obj);
        void Configure(object obj, String[] args);
        void Validate(object obj);
    }
}
