/*
 * Command-line entry point that merges the profile stats of two XML files into one CSV. Either
 * input may be missing, but not both. Each input that exists is read, in argument order, into one
 * MetadataParser, so the second file's rows follow the first's. The output is created and written
 * only after both reads succeed, and every failure prints the exception and sets exit code 1.
 */
using System;
using System.IO;

using Solvitra.Ros;

namespace Stats_Uploader
{
    class Program
    {
        static void Main(string[] args)
        {
            try 
            {
                // Expects exactly four positional arguments: input1, input2, output and platform.
                if (args.Length != 4)
                {
                    Console.Write("\n Usage: <stats_file_name.xml> <stats_file_name.xml> <profile_stats_filename.csv> <platform>");
                    Environment.ExitCode = 1;
                    return;
                }
                else if (File.Exists(args[0].ToString()) || File.Exists(args[1].ToString()))
                {
                    Console.Write("\n Found [" + args.Length + "] arguments");
                    Console.Write("\n Input File - " + args[0].ToString());
                    Console.Write("\n Input File  - " + args[1].ToString());
                    Console.Write("\n Output - " + args[2].ToString());
                    Console.Write("\n Platform - " + args[3].ToString());
                    
                    MetadataParser stats = new MetadataParser();

                    if (File.Exists(args[0].ToString()))
                    {
                        //read in the xml file
                        if (!stats.ReadInXml(args[0].ToString(), args[3].ToString()))
                        {
                            throw new System.Exception("Error parsing file " + args[0].ToString());
                        }
                    }

                    if (File.Exists(args[1].ToString()))
                    {
                        //read in the xml file
                        if (!stats.ReadInXml(args[1].ToString(), args[3].ToString()))
                        {
                            throw new System.Exception("Error parsing file " + args[1].ToString());
                        }
                    }
                    
                    //open file
                    FileInfo outputFile = new FileInfo(args[2].ToString());
                    using StreamWriter writer = outputFile.CreateText();

                    //write the csv file with processed information
                    if (!stats.WriteToCsv(writer))
                    {
                        // By this point the file has already been created, so a write failure can
                        // leave it with only part of the rows.
                        throw new System.Exception("Error writing file " + args[2].ToString());
                    }
                    
                    //close file
                    writer.Close();
                }
                else
                {
                    throw new System.Exception("No input file found " + args[0].ToString() + " " + args[1].ToString());
                }
            }

            catch (System.Exception e)
            {
               Console.Write("\n");
               Console.Write("\n");
               Console.Write("\n Error - " + e.ToString());
               // The nonzero exit code is the only failure signal apart from the printed message.
               Environment.ExitCode = 1;
               return;
            }
        }
    }
}
