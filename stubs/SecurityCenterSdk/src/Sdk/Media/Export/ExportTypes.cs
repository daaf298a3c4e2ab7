// Stand-in for the Security Center SDK (Lantedor.Sdk.Media.Export): the export formats, results and
// event arguments of the exporter, the converter and the file encryption.
using System;

namespace Lantedor.Sdk.Media.Export
{
    public enum ExportVideoFormat
    {
        G64,
        Asf
    }

    public enum ExportResults
    {
        Success,
        Canceled,
        DataUnavailable,
        Invalid,
        NotEnoughDiskSpace,
        Timeout
    }

    public enum ConversionResult
    {
        Success,
        Canceled,
        FailureNoVideo,
        FailureNotEnoughDiskSpace,
        Failure
    }

    /// <summary>The format an export is made in, with its options.</summary>
    public abstract class ExportVideoFormatBase
    {
        public abstract ExportVideoFormat VideoFormat { get; }
    }

    /// <summary>The exporter's own format (.g64: the camera's JPEG frames with their times), optionally encrypted with Key.</summary>
    public class ExportVideoFormatG64 : ExportVideoFormatBase
    {
        public override ExportVideoFormat VideoFormat
        {
            get { return ExportVideoFormat.G64; }
        }

        public bool EncryptFile { get; set; }

        /// <summary>Password the file is encrypted with.</summary>
        public string Key { get; set; }

        public bool TransfertWatermarksWithData { get; set; }
    }

    /// <summary>An ASF file (Motion JPEG video) made from the .g64 export.</summary>
    public class ExportVideoFormatAsf : ExportVideoFormatBase
    {
        public override ExportVideoFormat VideoFormat
        {
            get { return ExportVideoFormat.Asf; }
        }

        public bool DisplayDateTimeOnVideo { get; set; }

        public bool ExportAudio { get; set; }

        /// <summary>One of the Profile values of G64ToAsfConverter.GetAsfProfilesInformation.</summary>
        public string Profile { get; set; }
    }

    public class AsfProfile
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Profile { get; set; }
    }

    public class ExportStartedEventArgs : EventArgs
    {
        internal ExportStartedEventArgs(string path) { CompleteExportFilePath = path; }

        public string CompleteExportFilePath { get; private set; }
    }

    public class ExportStatisticsEventArgs : EventArgs
    {
        internal ExportStatisticsEventArgs(double percent) { ExportPercentComplete = percent; }

        public double ExportPercentComplete { get; private set; }
    }

    public class ExportEndedEventArgs : EventArgs
    {
        internal ExportEndedEventArgs(ExportResults results, string errorMessage, Exception exception)
        {
            Results = results;
            ErrorMessage = errorMessage;
            ExceptionDetails = exception;
        }

        public ExportResults Results { get; private set; }

        public string ErrorMessage { get; private set; }

        public Exception ExceptionDetails { get; private set; }
    }

    public class ConversionFinishedEventArgs : EventArgs
    {
        internal ConversionFinishedEventArgs(ConversionResult result, string errorMessage, Exception exception)
        {
            Result = result;
            ErrorMessage = errorMessage;
            ExceptionDetails = exception;
        }

        public ConversionResult Result { get; private set; }

        public string ErrorMessage { get; private set; }

        public Exception ExceptionDetails { get; private set; }
    }

    public class FileEncryptionResult
    {
        internal FileEncryptionResult(bool success, string outputFile)
        {
            Success = success;
            OutputFile = outputFile;
        }

        public bool Success { get; private set; }

        public string OutputFile { get; private set; }
    }
}
