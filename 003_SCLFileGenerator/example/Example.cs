using System;

// Merges the SCL files named on the command line into one SCL document and prints it.
class Example
{
    static void Main(string[] args)
    {
        var generator = new SCLFileGenerator.SCLFileGenerator();
        var document = generator.CreateSCLFile(ref args, "Example", "IED1", "REF543", "1.0", "");
        document.Save(Console.Out);
        Console.WriteLine();
    }
}
