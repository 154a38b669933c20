/*
 * Runs one end-to-end check of PepipostEmailService: starts the local stub API as a child process,
 * waits until it is ready, sends a two-recipient mail with an attachment, and compares the request
 * the stub prints.
 */
#:project ../src
#:package Microsoft.Extensions.Configuration@10.0.0
#:property PublishAot=false
using GALREVAN.EmailProvider.Pepipost;
using GALREVAN.EmailService.Business.Configs;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.Net.Mail;

var pepipostApi = Process.Start(new ProcessStartInfo("dotnet", "run stubs/PepipostApi.cs") { RedirectStandardOutput = true })!;
try
{
    // Waits until the stub prints Listening, so the request is not sent before the port is open.
    // It also stops at end of output if the stub exits.
    while (pepipostApi.StandardOutput.ReadLine() is not ("Listening" or null))
    {
    }

    var configuration = new ConfigurationManager();
    configuration["EmailSettings:PepipostEmailServiceAPIKey"] = "key";
    configuration["EmailSettings:PepipostEmailServiceAPIUrl"] = "http://127.0.0.1:5025/";
    var emailSettings = new EmailSettings { Sender = "s@x.io" };

    var sent = await new PepipostEmailService(configuration, emailSettings, new EmailServiceSettings(), null!).SendEmail(emailSettings, null, "a@x.io; b@x.io", null, null, "S", "B", new[] { new Attachment(new MemoryStream(new byte[] { 1, 2, 3 }), "a") });

    // The stub prints the api_key header and the body on one line. AQID is the Base64 of bytes 1,
    // 2, 3.
    if (!sent || pepipostApi.StandardOutput.ReadLine() != """key {"from":{"email":"s@x.io"},"subject":"S","content":[{"type":"html","value":"B"}],"personalizations":[{"to":[{"email":"a@x.io"},{"email":"b@x.io"}]}],"attachments":[{"name":"a","content":"AQID"}]}""")
    {
        throw new Exception("0 passed, 1 failed");
    }

    Console.WriteLine("1 passed, 0 failed");
}
finally
{
    // Kill(true) stops the whole process tree, so the stub server ends even when the check throws.
    pepipostApi.Kill(true);
}
