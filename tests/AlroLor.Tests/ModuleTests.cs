/*
 * Checks what CustomInitialize and the menu callbacks return or leave behind after Session.Start,
 * for an administrator or an ordinary user.
 */
using System.Linq;
using Xunit;

namespace AlroLor.Tests
{
    // The module's start and its commands, as Explorer calls them
    public class ModuleTests
    {
        [Fact]
        public void CustomInitializeRegistersTheUpdateLinkDataPostHook()
        {
            Session.Start("admin");
            Assert.True(Session.SetAttributes(2, 1, "O_DOC_DESCRIPTION=Annual report"));

            // The hook's log line, right after the registration line, shows that the attribute
            // change reached a hook that CustomInitialize set up.
            Assert.Equal(new[] { "AlroLors registered.", "Create Link Data Posthook" }, Session.LogLines().Take(2));
        }

        [Fact]
        public void ProjectCommandRefreshesTheDocumentWindowsWhenTheAddressIsSet()
        {
            Session.Start("admin");
            // The count is read first so the check depends only on the increase by one, not on the
            // absolute count.
            int iUpdates = AlroLorHost.Explorer.pwstub_GetDocumentWindowUpdates();

            Assert.Equal(1, AlroLor.ProjectCommand(2));
            Assert.Equal(iUpdates + 1, AlroLorHost.Explorer.pwstub_GetDocumentWindowUpdates());
        }

        [Fact]
        public void GenericCommandReturnsOne()
        {
            Session.Start("jsmith");
            Assert.Equal(1, AlroLor.GenericCommand());
        }

        [Theory]
        [InlineData("admin", PWWrapper.MenuItemStateFlag.Show)]
        [InlineData("jsmith", PWWrapper.MenuItemStateFlag.GrayedOut)]
        public void MenuStateShowsTheCommandsToAdministratorsOnly(string sUser, PWWrapper.MenuItemStateFlag expected)
        {
            Session.Start(sUser);
            Assert.Equal(expected, AlroLor.MenuStateFunction(0, 0));
        }
    }
}
