using System.Linq;

using HtmlAgilityPack;

namespace Evvitor.Service.Evrolix
{
	public static class HtmlNodeExtension
	{
		/// <summary>
		/// The text of an HTML fragment without its tags, entities decoded, scripts and styles left
		/// out, the text pieces joined by single spaces; null stays null.
		/// </summary>
		public static string ToPlainText(string html)
		{
			if (html == null)
			{
				return null;
			}

			var document = new HtmlDocument();
			document.LoadHtml(html);
			var texts = document.DocumentNode.DescendantsAndSelf().OfType<HtmlTextNode>()
				.Where(x => x.ParentNode.Name != "script" && x.ParentNode.Name != "style")
				.Select(x => HtmlEntity.DeEntitize(x.Text).Trim())
				.Where(x => x.Length > 0);
			return string.Join(" ", texts);
		}
	}
}
