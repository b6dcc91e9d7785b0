/*
 * Describes the content of a listing description template as a tree of plain objects that
 * Newtonsoft.Json turns into indented JSON. DescriptionTemplateData is the root: it holds the body
 * background, a header with logo and menu, a footer logo, sidebar blocks of links and images, a
 * condition-description switch, a main image gallery and tabs. GetSampleDescriptionTemplateData
 * builds a fully populated example of this tree, and AsJsonString serializes any instance together
 * with its fixed SchemaVersion. Alignment values are written as enum names rather than numbers
 * through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace SharedUserInterface.Models
{
	public class DescriptionTemplateData
	{
		/// <summary>
		/// Get-only with an initializer, so every instance reports "2.0"; Newtonsoft still writes
		/// it because it serializes public readable properties.
		/// </summary>
		public string SchemaVersion { get; } = "2.0";


		/// <summary>
		/// These sections are not initialized; with default Newtonsoft settings an unassigned one
		/// is written as JSON null.
		/// </summary>
		public Body Body { get; set; }
		public Header Header { get; set; }
		public Footer Footer { get; set; }
		public IEnumerable<SidebarItem> Sidebar { get; set; }
		public ConditionDescription ConditionDescription { get; set; }

		public IEnumerable<Image> Images { get; set; }

		public IEnumerable<Tab> Tabs { get; set; }


		/// <summary>
		/// Serializes the whole tree with indentation; Position values come out as names such as
		/// "Center" because of the converter attributes on Logo and Menu.
		/// </summary>
		public string AsJsonString()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented);
		}

		/// <summary>
		/// Builds a new instance on every call, so a caller may change the result without affecting
		/// later samples.
		/// </summary>
		public static DescriptionTemplateData GetSampleDescriptionTemplateData()
		{
			return new DescriptionTemplateData()
			{
				Body = new Body()
				{
					BackgroundImage = "https://templates.example/DescriptionTemplates/images/body-img.png",
					ShowBackgroundImage = true
				},

				Header = new Header()
				{
					Logo = new Logo()
					{
						IsVisible = true,
						Url = "https://templates.example/DescriptionTemplates/images/logo-header.png",
						Position = HorizontalAlignmentEnum.Center
					},

					Menu = new Menu()
					{
						Position = HorizontalAlignmentEnum.Center,
						Items = new List<MenuItem>()
						{
							new()
							{
								// Menu entries keep their list order in the JSON; each Href is the
								// "#" placeholder.
								Text = "Decimal",
								Href = "#"
							},

							new()
							{
								Text = "Pre-Decimal",
								Href = "#"
							},

							new()
							{
								Text = "BankNotes",
								Href = "#"
							},

							new()
							{
								Text = "Top-Top",
								Href = "#"
							},

							new()
							{
								Text = "Featured",
								Href = "#"
							},
						}
					}
				},

				Footer = new Footer()
				{
					Logo = new Logo()
					{
						IsVisible = true,
						Url = "https://templates.example/DescriptionTemplates/images/logo-header.png",
						Position = HorizontalAlignmentEnum.Left
					}
				},

				Sidebar = new List<SidebarItem>()
				{
					new()
					{
						// A single sidebar block that combines a titled link list with a thumbnail
						// gallery; each link Url is "#".
						Title = "Shop Categories",
						Links = new List<Link>()
						{
							new()
							{
								Title = "Hunting",
								Url = "#"
							},

							new()
							{
								Title = "Holsters, Belts & Pouches",
								Url = "#"
							},

							new()
							{
								Title = "Scopes Optics & Lasers",
								Url = "#"
							},

							new()
							{
								Title = "Gun Smithing & Maintenance",
								Url = "#"
							},

							new()
							{
								Title = "Reloading Equipment",
								Url = "#"
							},
						},

						Images = new List<Image>()
						{
							new()
							{
								// Each Image pairs a full-size URL with a small one; these four
								// pairs are the same as the main gallery's.
								Full = "https://templates.example/DescriptionTemplates/images/img-1.jpg",
								Small = "https://templates.example/DescriptionTemplates/images/small-img-1.jpg",
							},

							new()
							{
								Full = "https://templates.example/DescriptionTemplates/images/img-2.jpg",
								Small = "https://templates.example/DescriptionTemplates/images/small-img-2.jpg",
							},

							new()
							{
								Full = "https://templates.example/DescriptionTemplates/images/img-3.jpg",
								Small = "https://templates.example/DescriptionTemplates/images/small-img-3.jpg",
							},

							new()
							{
								Full = "https://templates.example/DescriptionTemplates/images/img-4.jpg",
								Small = "https://templates.example/DescriptionTemplates/images/small-img-4.jpg",
							},
						}
					}
				},

				ConditionDescription = new ConditionDescription()
				{
					IsVisible = true
				},

				Images = new List<Image>()
				{
					new()
					{
						// Main gallery: four full/small pairs, identical to the sidebar images
						// above.
						Full = "https://templates.example/DescriptionTemplates/images/img-1.jpg",
						Small = "https://templates.example/DescriptionTemplates/images/small-img-1.jpg",
					},

					new()
					{
						Full = "https://templates.example/DescriptionTemplates/images/img-2.jpg",
						Small = "https://templates.example/DescriptionTemplates/images/small-img-2.jpg",
					},

					new()
					{
						Full = "https://templates.example/DescriptionTemplates/images/img-3.jpg",
						Small = "https://templates.example/DescriptionTemplates/images/small-img-3.jpg",
					},

					new()
					{
						Full = "https://templates.example/DescriptionTemplates/images/img-4.jpg",
						Small = "https://templates.example/DescriptionTemplates/images/small-img-4.jpg",
					},
				},

				Tabs = new List<Tab>()
				{
					new()
					{
						// Content holds a double-bracket token such as [[Payment]] rather than
						// final text; the $ prefix changes nothing because the strings contain no
						// interpolation holes.
						Title = "About Us",
						Content = $"[[AboutUs]]"
					},

					new()
					{
						Title = "Payment",
						Content = $"[[Payment]]"
					},

					new()
					{
						Title = "Shipping",
						Content = $"[[Shipping]]"
					},

					new()
					{
						Title = "Returns",
						Content = $"[[Returns]]"
					},

					new()
					{
						Title = "Feedback",
						Content = $"[[Feedback]]"
					}
				}
			};
		}
	}

	/// <summary>
	/// ShowBackgroundImage is a separate switch, so BackgroundImage can be set while still turned
	/// off.
	/// </summary>
	public class Body
	{
		public bool ShowBackgroundImage { get; set; }
		public string? BackgroundImage { get; set; }
	}

	/// <summary>
	/// Logo and Menu each carry their own Position, so the two can be aligned independently.
	/// </summary>
	public class Header
	{
		public Logo Logo { get; set; }
		public Menu Menu { get; set; }
	}

	public class Footer
	{
		public Logo Logo { get; set; }
	}

	/// <summary>
	/// Links and Images are both optional and either may be null in the serialized output.
	/// </summary>
	public class SidebarItem
	{
		public string? Title { get; set; }

		public IEnumerable<Link>? Links { get; set; }

		public IEnumerable<Image>? Images { get; set; }
	}

	public class Logo
	{
		public bool IsVisible { get; set; }
		public string? Url { get; set; }

		/// <summary>
		/// Writes Position by member name instead of its number, so renaming a
		/// HorizontalAlignmentEnum member changes the JSON.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public HorizontalAlignmentEnum Position { get; set; }
	}

	public class Menu
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public HorizontalAlignmentEnum Position { get; set; }

		/// <summary>
		/// Not initialized; a Menu created without Items serializes it as null.
		/// </summary>
		public IEnumerable<MenuItem> Items { get; set; }
	}

	public class MenuItem
	{
		public string? Text { get; set; }
		public string? Href { get; set; }
	}

	public class Link
	{
		public string? Title { get; set; }
		public string? Url { get; set; }
	}

	/// <summary>
	/// Full and Small are independent URLs; nothing here requires both to be set.
	/// </summary>
	public class Image
	{
		public string? Full { get; set; }

		public string? Small { get; set; }
	}

	/// <summary>
	/// Only a visibility switch; the condition text itself is not stored in this model.
	/// </summary>
	public class ConditionDescription
	{
		public bool IsVisible { get; set; }
	}

	public class Tab
	{
		public string? Title { get; set; }
		public string? Content { get; set; }
	}


}
