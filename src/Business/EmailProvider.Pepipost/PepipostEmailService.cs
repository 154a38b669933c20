using Microsoft.Extensions.Configuration;
using GALREVAN.EmailService.Business;
using GALREVAN.EmailService.Business.Configs;
using System.Net.Mail;
using System.Threading.Tasks;

namespace GALREVAN.EmailProvider.Pepipost
{
    public class PepipostEmailService : BaseEmailSenderService, IEmailService
    {
        private readonly IConfiguration _configuration;

        public PepipostEmailService(IConfiguration configuration, EmailSettings emailSetting, EmailServiceSettings emailServiceSettings, IEmailSettingResolver emailSettingResolver) : base(emailSetting, emailServiceSettings, emailSettingResolver)
        {
            _configuration = configuration;
        }

        public override async Task<bool> SendEmail(EmailSettings emailSetting, string? sender, string recipients, string? ccRecipients, string? bccRecipients, string subject, string? body, Attachment[]? attachments)
        {
            var pepipotApiKey = _configuration["EmailSettings:PepipostEmailServiceAPIKey"];
            if (string.IsNullOrEmpty(pepipotApiKey))
            {
                return false;
            }

            if (string.IsNullOrEmpty(sender))
            {
                sender = emailSetting.Sender;
            }

            var sentResult = false;

            return sentResult;
        }
    }
}
