/*
 * Unit checks of the receive window's text helpers: ticket id parsing, address filtering, encoded
 * subject decoding and body selection in a MIME tree. xUnit makes a new class instance per test,
 * so each test gets its own window and Dispose frees it.
 */
using System;
using Pop3;
using Xunit;

namespace NorteVex.Tests
{
    public class RuleTests : IDisposable
    {
        private readonly ReceiveEmail frmReceive = new ReceiveEmail();

        public void Dispose()
        {
            frmReceive.Dispose();
        }

        [Fact]
        public void retriveTicketId_TakesTheDigitsAfterTheMarker()
        {
            string sTicketId, sReplySubject;
            // The digits after Ticket Id:- become the id, and the reply subject is the input
            // unchanged because it already carries the marker.
            Assert.True(frmReceive.retriveTicketId("Re: Ticket Id:-42 Printer", out sTicketId, out sReplySubject));
            Assert.Equal("42", sTicketId);
            Assert.Equal("Re: Ticket Id:-42 Printer", sReplySubject);
        }

        [Fact]
        public void FilterEmailAddress_KeepsTheAddressOfEachRecipient()
        {
            Assert.Equal("alice@example.com,bob@example.com", frmReceive.FilterEmailAddress("Alice Smith <alice@example.com>,bob@example.com"));
        }

        [Fact]
        public void decodeSubject_DecodesQAndBEncodedUtf8()
        {
            Assert.Equal("Café", frmReceive.decodeSubject("=?utf-8?Q?Caf=C3=A9?="));
            Assert.Equal("École", frmReceive.decodeSubject("=?UTF-8?B?w4ljb2xl?="));
        }

        [Fact]
        public void getEmailBody_TakesTheLastInlineTextOfNestedParts()
        {
            RxMailMessage alternative = Part("multipart", "alternative", null);
            alternative.Entities.Add(Part("text", "plain", "plain text"));
            alternative.Entities.Add(Part("text", "html", "<b>html</b>"));
            RxMailMessage attachment = Part("text", "plain", "attached text");
            attachment.ContentDisposition = new System.Net.Mime.ContentDisposition("attachment; filename=a.txt");
            RxMailMessage mailMessage = Part("multipart", "mixed", null);
            mailMessage.Entities.Add(alternative);
            mailMessage.Entities.Add(attachment);
            // The tree is mixed{alternative{plain, html}, attachment}. The attachment is skipped
            // for its disposition even though it is text and comes last, which leaves the html
            // part as the last inline text.
            Assert.Equal("<b>html</b>", frmReceive.getEmailBody(mailMessage, ""));
        }

        private static RxMailMessage Part(string sMainType, string sSubType, string sBody)
        {
            return new RxMailMessage { MediaMainType = sMainType, MediaSubType = sSubType, Body = sBody };
        }
    }
}
