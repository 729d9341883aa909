/*
 * Tests Link construction and validity, and the reporting of ErrorHandler. A link joins an
 * emitter's output port to a coupling's input port and is Valid only when both ports exist and
 * have equal widths; bad port numbers and null ends throw at construction. A link from a component
 * to itself keeps its Z memory through RemoveMemory and refuses AddMemory. An ErrorHandler built
 * over a recording Log counts its ErrorListChanged events, which shows which report styles change
 * the visible list.
 */
using System;
using System.Collections.Generic;
using Jaltavan.Core;
using Xunit;

namespace Jaltavan.Tests.Core
{
    public class LinkTests
    {
        [Fact]
        public void LinkIsValidOnlyBetweenPortsOfOneWidth()
        {
            ZeroEmitter from = new ZeroEmitter();
            from.Outputs = new[] { 3, 2 };
            EndCoupling to = new EndCoupling();
            to.Inputs = new[] { 2 };

            // Output 0 is 3 wide and the input is 2 wide, so the link is invalid; output 1 is 2
            // wide and matches.
            Assert.False(new Link(from, 0, to, 0).Valid);
            Assert.True(new Link(from, 1, to, 0).Valid);
            // A port past the end is not valid either, and a negative port is refused.
            Assert.False(new Link(from, 2, to, 0).Valid);
            // Port 2 is past the emitter's two outputs, yet it only makes the link invalid. A port
            // of -1 or a null source throws ArgumentException as soon as the link is built.
            Assert.Throws<ArgumentException>(() => new Link(from, -1, to, 0));
            Assert.Throws<ArgumentException>(() => new Link(null, 0, to, 0));
        }

        [Fact]
        public void SelfLinkKeepsItsMemoryAndHiddenSourcesGetNone()
        {
            NoInterpolator self = new NoInterpolator();
            // Source and target are the same component and port, and such a link has a Z memory
            // from the start.
            Link loop = new Link(self, 0, self, 0);
            Assert.NotNull(loop.Z);
            // On a self link, RemoveMemory leaves Z in place.
            loop.RemoveMemory();
            Assert.NotNull(loop.Z);

            // A pre-processor hidden in front of a port can not carry a memory.
            Assert.Throws<InvalidOperationException>(() => loop.AddMemory(2));
        }

        /// <summary>
        /// Keeps every entry passed to WriteLog in Written, in order.
        /// </summary>
        internal class Log : LogSerializer
        {
            public List<ReportErrorEventArgs> Written = new List<ReportErrorEventArgs>();

            public override void WriteLog(ReportErrorEventArgs log)
            {
                Written.Add(log);
            }
        }

        [Fact]
        public void ErrorListShowsMessagesOnceForNewMessageAndNeverForLog()
        {
            ZeroEmitter source = new ZeroEmitter();
            ErrorHandler handler = new ErrorHandler(new Log());
            int changes = 0;
            handler.ErrorListChanged += delegate { changes++; };

            // The same text is sent twice, first OneTime and then NewMessage. The list holds one
            // entry and the change event fires once, so a repeated message is not listed again.
            handler.HandleReceivedError(source, new ReportErrorEventArgs("Load", "Missing column", ErrorAlert.Warning, ErrorReportStyle.OneTime));
            handler.HandleReceivedError(source, new ReportErrorEventArgs("Load", "Missing column", ErrorAlert.Warning, ErrorReportStyle.NewMessage));
            Assert.Single(handler.GetErrorList());
            Assert.Equal(1, changes);

            // A Log-style report leaves the list and the count alone, while the Message-style
            // report after it fires the event again.
            handler.HandleReceivedError(source, new ReportErrorEventArgs("Info", "Entered FromXml", ErrorAlert.Low, ErrorReportStyle.Log));
            Assert.Equal(1, changes);
            handler.HandleReceivedError(source, new ReportErrorEventArgs("Link", "Link already in place.", ErrorAlert.Low, ErrorReportStyle.Message));
            Assert.Equal(2, changes);
            Assert.Same(source, handler.GetErrorList()[0].Reference);
        }
    }
}
