/*
 * Sends mail by posting a JSON body to the Pepipost HTTP API and reports whether the response
 * status code was a success. Each send reads the API key and endpoint from configuration, and a
 * built-in endpoint is used when none is configured. Recipient lists are split into address
 * objects, attachments are base64-encoded, and null JSON fields are left out.
 */
using Microsoft.Extensions.Configuration;
using GALREVAN.EmailService.Business;
using GALREVAN.EmailService.Business.Configs;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Mail;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace GALREVAN.EmailProvider.Pepipost
{
    public class PepipostEmailService : BaseEmailSenderService, IEmailService
    {
        /// <summary>
        /// One static client is shared by every instance, so all sends reuse it.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        private readonly IConfiguration _configuration;

        public PepipostEmailService(IConfiguration configuration, EmailSettings emailSetting, EmailServiceSettings emailServiceSettings, IEmailSettingResolver emailSettingResolver) : base(emailSetting, emailServiceSettings, emailSettingResolver)
        {
            _configuration = configuration;
        }

        public override async Task<bool> SendEmail(EmailSettings emailSetting, string? sender, string recipients, string? ccRecipients, string? bccRecipients, string subject, string? body, Attachment[]? attachments)
        {
            var pepipostApiKey = _configuration["EmailSettings:PepipostEmailServiceAPIKey"];
            // With no API key, no request is made and the send reports failure.
            if (string.IsNullOrEmpty(pepipostApiKey))
            {
                return false;
            }

            if (string.IsNullOrEmpty(sender))
            {
                sender = emailSetting.Sender;
            }

            var request = new HttpRequestMessage(HttpMethod.Post, _configuration["EmailSettings:PepipostEmailServiceAPIUrl"] ?? "https://api.pepipost.com/v5/mail/send");
            request.Headers.Add("api_key", pepipostApiKey);
            // WhenWritingNull omits null cc, bcc, attachments or body rather than sending them as
            // nulls.
            request.Content = JsonContent.Create(new
            {
                from = new { email = sender },
                subject,
                content = new[] { new { type = "html", value = body } },
                personalizations = new[] { new { to = ToAddresses(recipients), cc = ToAddresses(ccRecipients), bcc = ToAddresses(bccRecipients) } },
                attachments = attachments?.Select(attachment => new { name = attachment.Name, content = Convert.ToBase64String(new BinaryReader(attachment.ContentStream).ReadBytes((int)attachment.ContentStream.Length)) })
            }, options: new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
            // A non-success status gives false, while exceptions from the send propagate to the
            // caller.
            return (await _httpClient.SendAsync(request)).IsSuccessStatusCode;
        }

        private static object[]? ToAddresses(string? addresses)
        {
            // Commas and semicolons both separate addresses, for example "a; b,," gives two
            // entries, a and b; null input stays null so the field is omitted.
            return addresses?.Split(new[] { ',', ';' }, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Select(address => new { email = address }).ToArray();
        }
    }
}
