/*
 * Checks login, group permissions, the session store and page merging in-process, each test on its
 * own temporary copy of the site. GroupsGivePermissions writes its own config.xml and users.config
 * into the copy and then re-reads the settings before logging anyone in.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using fCMS.Commands;
using fCMS.Content;
using fCMS.Security;
using fCMS.Session;
using fCMS.Settings;
using Xunit;

namespace fCMS.Tests
{
	/// <summary>
	/// The rules login and content rest on, in-process on a temporary copy of the site.
	/// </summary>
	public class LoginContentRulesTests : IDisposable
	{
		private readonly string root = Site.CopyWeb();

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		/// <summary>
		/// Each group's browser root is "/" plus the group's name. A null edit leaves out the fcms
		/// block altogether.
		/// </summary>
		private static string Group(string name, string upload, string delete, string edit)
		{
			return "<group name=\"" + name + "\"><filebrowser><root>/" + name + "</root><upload>" + upload + "</upload><delete>" + delete +
				"</delete><preview>false</preview></filebrowser>" + (edit == null ? "" : "<fcms><edit>" + edit + "</edit></fcms>") + "</group>";
		}

		private static UserInfo LogIn(string name)
		{
			UserInfo user = new UserInfo();
			Assert.True(user.LogIn(name, "p"));
			user.ReadPermissions();
			return user;
		}

		private static Tuple<string, FilePermissions>[] Permissions(UserInfo user)
		{
			return user.Permissions.Cast<PermissionInfo>().Select(p => Tuple.Create(p.FolderName, p.Permissions)).ToArray();
		}

		[Fact]
		public void GroupsGivePermissions()
		{
			File.WriteAllText(Path.Combine(root, "config", "config.xml"), "<config><global requireLogin=\"true\"><root>imgRoot</root><extensions>txt</extensions><maxsize>0</maxsize></global>" +
				Group("Full", "true", "TRUE", "false") + Group("up", "true", "false", null) + Group("del", "false", "true", null) + Group("read", "false", "false", "true") + "</config>");
			File.WriteAllText(Path.Combine(root, "config", "users.config"), "<users>" +
				"<group name=\"full\"><list><user name=\"both\" password=\"p\"/></list></group>" +
				"<group name=\"read\"><list><user name=\"both\" password=\"p\"/></list></group>" +
				"<group name=\"up\"><list><user name=\"other\" password=\"p\"/></list></group>" +
				"<group name=\"del\"><list><user name=\"other\" password=\"p\"/></list></group></users>");
			SettingsInfo.ReadSettings(root);

			// The password check is case-sensitive: "P" fails where "p" passes.
			Assert.False(new UserInfo().LogIn("both", "P"));
			UserInfo both = LogIn("both");
			// A user in two groups gets one entry per group, in config order. EditContent is true
			// for "both" because the read group allows editing, even though Full does not.
			Assert.Equal(new[] { Tuple.Create("/Full", FilePermissions.Full), Tuple.Create("/read", FilePermissions.Read) }, Permissions(both));
			Assert.True(both.EditContent);
			// For a folder under no group's root, each user gets the permission of their first
			// listed entry: Full for "both" and Upload for "other".
			Assert.Equal(FilePermissions.Full, both.GetPermission("/sub"));

			UserInfo other = LogIn("other");
			Assert.Equal(new[] { Tuple.Create("/up", FilePermissions.Upload), Tuple.Create("/del", FilePermissions.Delete) }, Permissions(other));
			Assert.False(other.EditContent);
			Assert.Equal(FilePermissions.Upload, other.GetPermission("/sub"));
			XmlElement answer = new CommandHelper(new LoginInfo(new UserInfo { UserName = "other", Password = "p" })).ExecuteCommand().DocumentElement;
			// The login answer's root joins the global root "imgRoot" with the first group's root
			// "/up".
			Assert.Equal("imgRoot/up", answer.GetAttribute("root"));
		}

		[Fact]
		public void SessionsBearConcurrentRequests()
		{
			// Four parallel workers each create, look up and remove 2000 sessions. Each lookup
			// must return the very object that was created.
			Parallel.For(0, 4, i =>
			{
				for (int n = 0; n < 2000; n++)
				{
					UserInfo user = SessionHelper.CreateNewSession(Guid.NewGuid().ToString());
					Assert.Same(user, SessionHelper.GetSession(user.HashCode));
					SessionHelper.RemoveSession(user);
				}
			});
		}

		[Fact]
		public void PagesAreReplacedAddedAndRemoved()
		{
			FieldInfo field = new FieldInfo("headline", "news", "<page n=\"1\">One</page><page n=\"2\">Two</page>");
			// Page 1 is replaced, the empty page 2 removes the stored page, and page 3 is added.
			field.UpdateContent("<page n=\"1\">Uno</page><page n=\"2\"></page><page n=\"3\">Tres</page>");
			Assert.Equal("<field path=\"headline\"><page n=\"1\">Uno</page><page n=\"3\">Tres</page></field>", field.GetContent());
		}
	}
}
