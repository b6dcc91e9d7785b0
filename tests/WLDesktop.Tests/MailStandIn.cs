using MimeKit;

namespace WLDesktop.Tests;

/// <summary>
/// Reads the mail folder of the SMTP stand-in (stubs/smtp) that stubs/azure/start.sh starts: stubs/azure/run/mail of
/// this repository, or WL_TEST_MAIL_DIR. The tests that send mail run where mail.listing-support.example points here.
/// </summary>
public static class MailStandIn
{
    public static string Folder => Environment.GetEnvironmentVariable("WL_TEST_MAIL_DIR") ?? Path.Combine(RepositoryRoot(), "stubs", "azure", "run", "mail");

    /// <summary>The first mail to the address with the subject, waiting up to 15 s for it to arrive.</summary>
    public static async Task<MimeMessage> WaitFor(string to, string subject)
    {
        for (var waited = 0; waited < 15_000; waited += 200)
        {
            foreach (var file in Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.eml") : [])
            {
                var message = await MimeMessage.LoadAsync(file);
                if (message.Subject == subject && message.To.Mailboxes.Any(m => m.Address == to))
                {
                    return message;
                }
            }
            await Task.Delay(200);
        }
        throw new TimeoutException($"No mail \"{subject}\" to {to} in {Folder}");
    }

    private static string RepositoryRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "WLDesktop.sln")))
        {
            dir = dir.Parent;
        }
        return dir?.FullName ?? throw new DirectoryNotFoundException("WLDesktop.sln not found above " + AppContext.BaseDirectory);
    }
}
