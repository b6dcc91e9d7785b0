/*
 * Message carrying a login URL to show, plus a settable Hide flag.
 */
namespace SharedUserInterface.Messages;
public class ShoweBayLoginPageMessage
{
	public string LoginUrl { get; set; }
	public bool Hide { get; set; }
	public ShoweBayLoginPageMessage(string loginUrl)
	{
		LoginUrl = loginUrl;
	}

}
