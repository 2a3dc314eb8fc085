/*
 * Drives export handlers, built for a guideline and an export type, against the in-process
 * backend, and checks the five values they report. A PNG job yields a file URL that can be
 * downloaded, an Excel export yields its file name and bytes, and an unknown guideline or the
 * snapshot type reports failure. The shared Export helper builds the model, hands it to a new
 * handler and runs the frame loop until the callback has filled an ExportResult.
 */
using Xunit;

namespace Displayer.Tests.Network
{
    [Collection("Engine")]
    public class ExportHandlerTests
    {
        /// <summary>
        /// Keeps the callback's five arguments so a test can assert on them after the frame loop
        /// returns.
        /// </summary>
        private class ExportResult
        {
            public bool Success;
            public string Url;
            public string FileName;
            public byte[] Data;
            public ExportType Type;
        }

        /// <summary>
        /// Every export, whatever its type, gets a PNG export model with user authoring cameras
        /// turned on; only the guideline id and the type given to the factory change between tests.
        /// The helper returns once the callback has fired, or RunUntil throws a TimeoutException.
        /// </summary>
        private static ExportResult Export(NetworkSession session, string guidelineId, ExportType type)
        {
            ExportResult result = null;
            var model = session.Resolve<ExportModelFactory<IPNGExportModel>>().Create();
            model.SetUseUserAuthoringCameras(true);
            session.Resolve<ExportHandlerFactory>().Create(guidelineId, type).CreateExport((IExportModel)model,
                (success, url, fileName, data, exportType) => result = new ExportResult { Success = success, Url = url, FileName = fileName, Data = data, Type = exportType });
            NetworkSession.RunUntil(() => result != null);
            return result;
        }

        [Fact]
        public void PollsAPngExportJobToItsFileUrl()
        {
            using var session = NetworkSession.Start();

            var result = Export(session, "gl-3d-1", ExportType.PNG);

            Assert.True(result.Success);
            Assert.Equal(ExportType.PNG, result.Type);
            Assert.StartsWith(session.Server.Url + "/files/exports/job-", result.Url);
            // The returned URL is fetched again with a synchronous GET, which shows the job's file
            // really exists on the server.
            Assert.True(session.Resolve<INetwork>().SendRequest(result.Url, MethodType.GET).StatusDone);
        }

        [Fact]
        public void DownloadsTheExcelExportWithItsFileName()
        {
            using var session = NetworkSession.Start();

            var result = Export(session, "gl-3d-1", ExportType.EXCEL);

            Assert.True(result.Success);
            Assert.Equal("Spring window 3D.xlsx", result.FileName);
            // An .xlsx file is a ZIP archive, so its first two bytes are the ZIP signature letters
            // P and K.
            Assert.Equal((byte)'P', result.Data[0]);
            Assert.Equal((byte)'K', result.Data[1]);
        }

        [Fact]
        public void ReportsAFailedJob()
        {
            using var session = NetworkSession.Start();

            Assert.False(Export(session, "unknown-guideline", ExportType.PNG).Success);
            // The snapshot type fails even for a known guideline, so failure is not only about the
            // id.
            Assert.False(Export(session, "gl-3d-1", ExportType.SNAPSHOT).Success);
        }
    }
}
