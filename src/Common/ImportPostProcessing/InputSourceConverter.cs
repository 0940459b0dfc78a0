/*
 * Runs each configured external tool marked as used to convert one import source into a new
 * temporary file, and returns the results as file input sources. Every tool receives the original
 * source: a file source is used at its own path, while any other source is first copied to a
 * temporary file. The source and target paths are exposed to the tool's argument string as the
 * system variables SourcePath and TargetPath, and the string is evaluated before the tool starts.
 * The first failure logs an error, removes the temporary files made for that tool and ends the run
 * with false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using log4net;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using static Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments.ExternalToolsFragment;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
    public class InputSourceConverter
    {
        private static readonly ILog _Log = LogManager.GetLogger("InputSourceConverter");

        /// <summary>
        /// Returns true when every used tool exits with code 0. On false, convertedSources keeps
        /// the outputs of tools that succeeded before the failure. Unused tools are skipped, so an
        /// empty or all-unused list returns true with no sources.
        /// </summary>
        public bool ConvertInputSource(IInputSource source, List<ExternalToolConfiguration> toolConfigurations, ImportLog importLog,
            out List<IInputSource> convertedSources)
        {
            convertedSources = new List<IInputSource>();

            foreach (var externalTool in toolConfigurations)
            {
                if (externalTool.IsToolUsed)
                {
                    var hasCreatedSourceTempFile = false;

                    // Validate the external tool path
                    string externalToolPath;
                    if (!externalTool.ToolPath.IsNullOrEmpty())
                    {
                        // A relative tool path is resolved against the process's current
                        // directory.
                        externalToolPath = Path.GetFullPath(externalTool.ToolPath);
                        if (!File.Exists(externalToolPath))
                        {
                           importLog.AppendStandardFormatedLogItem(LogState.Error, 
                               "The following tool for the file conversation was not found: " + externalToolPath);
                            _Log.ErrorFormat("The following tool for the file conversation was not found: " + externalToolPath);
                            return false;
                        }
                    }
                    else
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Error, 
                            "The file conversion was cancelled because no tool path was defined!");
                        _Log.ErrorFormat("The file conversion was cancelled because no tool path was defined!");
                        return false;
                    }

                    // Search for arguments 
                    var arguments = "";
                    if (!externalTool.ToolArguments.IsNullOrEmpty())
                    {
                        arguments = externalTool.ToolArguments;
                    }

                    // Create the source path, if a path is unavailable then create a temporary file
                    string sourcePath;
                    // Only a non-file source needs a copy, and only then is
                    // hasCreatedSourceTempFile set, so the cleanup below never deletes the
                    // caller's own file.
                    if (source is FileInputSource)
                    {
                        sourcePath = source.GetSourceFullName();
                    }
                    else
                    {
                        try
                        {
                            sourcePath = FindNewTempFileName("piweb_conv_src");

                            // CreateNew throws IOException if the name already exists; the catch
                            // below turns that into a cancelled conversion.
                            using (var writer = File.Open(sourcePath, FileMode.CreateNew))
                            {
                                source.GetInputAsStream().CopyTo(writer);
                            }

                            hasCreatedSourceTempFile = true;
                        }
                        catch (IOException e)
                        {
                            importLog.AppendStandardFormatedLogItem(LogState.Error, 
                                "The file conversion was cancelled because a temporary source file could not be created.");
                            _Log.Error("The file conversion was cancelled because a temporary source file could not be created.", e);
                            return false;
                        }
                    }

                    // Create the target path
                    string targetPath;
                    try
                    {
                        // Only a name is chosen here; no file is created, so the target is left
                        // for the tool to write.
                        targetPath = FindNewTempFileName("piweb_conv_tgt");
                    }
                    catch (IOException e)
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Error, 
                            "The file conversion was cancelled because a temporary target file could not be created.");
                        _Log.Error("The file conversion was cancelled because a temporary target file could not be created.", e);
                        if (hasCreatedSourceTempFile) File.Delete(sourcePath);
                        return false;
                    }

                    // Handle the argument string that could contain system variables
                    string finalArguments;
                    try
                    {
                        var collection = SystemVarCollectionHelper.CreateStandardCollection();
                        collection.Add(new SimpleSystemVar("SourcePath", SystemVarDataType.String, sourcePath));
                        collection.Add(new SimpleSystemVar("TargetPath", SystemVarDataType.String, targetPath));

                        // The argument string is evaluated as an expression against the standard
                        // variables plus the two paths.
                        finalArguments = SystemExpressionEngine.ThreadInstance.ParseAndEval(collection, null, arguments).ToString();
                    }
                    catch (LanguageException e)
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Error, 
                            "The file conversion was cancelled because some system variables in the tool arguments in " + arguments + " cannot be substituted: " + e.Message);
                        _Log.Error("The file conversion was cancelled because some system variables in the tool arguments in " + arguments + " cannot be substituted.", e);
                        if (hasCreatedSourceTempFile) File.Delete(sourcePath);
                        return false;
                    }

                    // Start conversion process
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(externalToolPath, finalArguments)
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        WorkingDirectory = Path.GetDirectoryName(externalToolPath),
                        RedirectStandardError = true
                    };

                    // Standard error is read to the end before WaitForExit, because a tool that
                    // fills the redirected pipe would otherwise block while this side waits for it
                    // to exit.
                    using (var process = Process.Start(processStartInfo))
                    {
                        string error;
                        using (var reader = process.StandardError)
                        {
                            error = reader.ReadToEnd();
                        }

                        process.WaitForExit();

                        // Only the exit code decides failure; error output from a tool that exits
                        // with 0 is read and then dropped.
                        if (process.ExitCode != 0)
                        {
                            importLog.AppendStandardFormatedLogItem(LogState.Error, 
                                 "The file conversation with the external tool was cancelled" +
                                " with the following error output: \n" + error);
                            _Log.ErrorFormat("The file conversation with the external tool '" + externalToolPath
                                                                                               + "' was cancelled with the following error output: \n" + error);
                            if (hasCreatedSourceTempFile) File.Delete(sourcePath);
                            // The tool may or may not have written the target before failing,
                            // hence the existence check.
                            if (File.Exists(targetPath))  File.Delete(targetPath);
                            return false;
                        }
                    }

                    // Add the converted file to the source list
                    convertedSources.Add(new FileInputSource(targetPath, true));
                    _Log.InfoFormat("The file conversation was done with the following command: " + externalToolPath + " " + finalArguments);

                    // The source copy is removed only after the tool has exited, since the tool
                    // reads from it.
                    if (hasCreatedSourceTempFile) File.Delete(sourcePath);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a name in the user's temp folder without creating the file. For example, prefix
        /// piweb_conv_tgt gives piweb_conv_tgt_ followed by the 32 hex digits of a new GUID and
        /// .tmp.
        /// </summary>
        public string FindNewTempFileName(string prefix)
        {
            string tempDir = System.IO.Path.GetTempPath();
            string guid = System.Guid.NewGuid().ToString("n");
            return System.IO.Path.Combine(tempDir, prefix + "_" + guid + ".tmp");
        }
    }
}
