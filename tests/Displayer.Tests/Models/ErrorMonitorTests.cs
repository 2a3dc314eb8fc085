/*
 * Starts the error monitor in a network session and fills user infos from the test server. It then
 * attaches user and session metadata and checks them on the event that Bugsnag records for a
 * thrown exception. The metadata must be set before the notify call to appear on the event.
 */
using System;
using System.Linq;
using BugsnagUnity;
using Displayer.Tests.Network;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class ErrorMonitorTests
    {
        [Fact]
        public void ReportsAnErrorWithUserAndSessionMetadata()
        {
            using var session = NetworkSession.Start();
            session.Container.InstantiateComponent<ErrorMonitorInitializer>(new GameObject("ErrorMonitor"));
            // One step of the engine loop runs the newly added initializer component before the
            // monitor is resolved.
            EngineLoop.Step();
            var userInfos = session.Resolve<IUserInfos>();
            userInfos.Populate(session.Resolve<INetwork>().SendRequest(session.Server.Url + "/privates/user/me", MethodType.GET).Text);
            var errorMonitor = session.Resolve<IErrorMonitor>();

            errorMonitor.SetUserMetadata(userInfos, session.Resolve<IUserSettings>());
            errorMonitor.SetSessionInfoMetadata(session.SessionInfo);
            try
            {
                throw new InvalidOperationException("broken shelf");
            }
            catch (Exception e)
            {
                // The exception is thrown and caught first, so it carries a stack trace when it is
                // notified.
                Bugsnag.Notify(e);
            }

            // Events.Last is the event just recorded for this exception.
            var report = Bugsnag.Events.Last();
            Assert.Contains("broken shelf", report.Errors[0].ErrorMessage);
            Assert.False(string.IsNullOrEmpty(report.GroupingHash));
            Assert.Equal("user-1", report.GetUser().Id);
            Assert.Equal("Jane Doe", report.GetUser().Name);
            // The settings section carries the session's scene id and scene type, and an AO flag.
            Assert.Equal("gl-3d-1", report.GetMetadata("settings", "Scene id"));
            Assert.Equal("Guideline", report.GetMetadata("settings", "Scene type"));
            Assert.Equal(true, report.GetMetadata("settings", "AO"));
        }
    }
}
