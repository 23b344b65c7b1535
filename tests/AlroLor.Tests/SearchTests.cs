/*
 * Runs PWSearch and SavedSearches calls against the sample datasource and compares the found
 * folders, documents or search ids with fixed expectations. Document results arrive as DataTables,
 * which Documents flattens to "ProjectId:DocumentId ProjectPath" strings in row order.
 * SearchDocuments fixes the start folder to project 2, so each test varies only the subfolder
 * flag, the name patterns, the originals flag, the environment and the attribute filters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace AlroLor.Tests
{
    // The API wrapper's searches on the stand-in's search wrapper and saved-search buffers
    public class SearchTests
    {
        static string[] Documents(DataTable dtDocuments)
        {
            return dtDocuments.Rows.Cast<DataRow>().Select(dr => string.Format("{0}:{1} {2}", dr["ProjectId"], dr["DocumentId"], dr["ProjectPath"])).ToArray();
        }

        static DataTable SearchDocuments(bool bSubFolders, string sDocumentName, string sFileName, bool bOriginalsOnly, int iEnvironmentId, SortedList<string, string> slAttributes)
        {
            // Every other search argument is pinned to an empty string, false or true, so the
            // results depend only on the six passed values.
            return PWSearch.SearchForDocumentsMinMemory(2, bSubFolders, string.Empty, false, false, false, sDocumentName, sFileName, string.Empty, bOriginalsOnly, iEnvironmentId, slAttributes, true);
        }

        [Fact]
        public void FoldersAreFoundByNamePattern()
        {
            Session.Start("admin");
            // Dra* matches only folder 3, and the value is its full backslash path; a pattern that
            // matches nothing gives an empty dictionary, not null.
            Assert.Equal(new Dictionary<int, string> { { 3, @"Projects\Alpha\Drawings" } }, PWSearch.GetListOfProjectsFromName("Dra*", true));
            Assert.Equal(new[] { 4 }, PWSearch.GetListOfProjectsFromName("?e*", false).Keys);
            Assert.Empty(PWSearch.GetListOfProjectsFromName("Nothing*", true));
        }

        [Fact]
        public void RichProjectsAreFoundByClassAndAllPropertyValues()
        {
            Session.Start("admin");
            Assert.Equal(new[] { 2, 4 }, PWSearch.GetListOfRichProjectsFromProperties("Project", new SortedList<string, string> { { "Region", "North" } }, false).Keys);
            // Adding Client narrows 2 and 4 to 2, so a folder must match every listed property,
            // not just one.
            Assert.Equal(new[] { 2 }, PWSearch.GetListOfRichProjectsFromProperties("Project", new SortedList<string, string> { { "Region", "North" }, { "Client", "Norverio" } }, false).Keys);
        }

        [Fact]
        public void DocumentsAreFoundInTheFolderAndItsSubfoldersWhenAsked()
        {
            Session.Start("admin");
            SortedList<string, string> slNone = new SortedList<string, string>();
            Assert.Equal(new[] { @"2:1 Projects\Alpha", @"2:2 Projects\Alpha", @"2:3 Projects\Alpha" }, Documents(SearchDocuments(false, string.Empty, string.Empty, false, 0, slNone)));
            // Without subfolders only project 2's own documents come back; with them, the *.dwg
            // file pattern reaches the documents of folder 3.
            Assert.Equal(new[] { @"3:4 Projects\Alpha\Drawings", @"3:5 Projects\Alpha\Drawings" }, Documents(SearchDocuments(true, string.Empty, "*.dwg", false, 0, slNone)));
            Assert.Empty(Documents(SearchDocuments(true, "Nothing*", string.Empty, false, 0, slNone)));
            // the stand-in's wrapper lacks this entry point: the failure reaches the caller, not an empty table
            Assert.Throws<EntryPointNotFoundException>(() => PWSearch.SearchForDocumentsWithStatesAndDates(2, false, string.Empty, false, false, false, string.Empty, string.Empty, string.Empty, false, 0, slNone, new List<int>(), string.Empty, string.Empty, true));
        }

        [Fact]
        public void DocumentFiltersNarrowTheSearch()
        {
            Session.Start("admin");
            Assert.Equal(new[] { @"3:4 Projects\Alpha\Drawings" }, Documents(SearchDocuments(true, string.Empty, string.Empty, false, 0, new SortedList<string, string> { { "O_DISCIPLINE", "Civ*" } })));
            Assert.Equal(new[] { @"2:2 Projects\Alpha" }, Documents(SearchDocuments(true, "Spec*", string.Empty, true, 0, new SortedList<string, string>())));
            // Environment 2 selects documents 3:4 and 3:5; the paths are cut off so only the ids
            // are compared.
            Assert.Equal(new[] { "3:4", "3:5" }, Documents(SearchDocuments(true, string.Empty, string.Empty, false, 2, new SortedList<string, string>())).Select(s => s.Split(' ')[0]));
        }

        [Fact]
        public void SavedSearchesFindTheirDocuments()
        {
            Session.Start("admin");
            Assert.Equal(new[] { @"3:4 Projects\Alpha\Drawings", @"3:5 Projects\Alpha\Drawings" }, Documents(PWSearch.SearchForDocumentsByQueryNameMinMemory("All Drawings", true)));
            Assert.Equal(new[] { @"2:2 Projects\Alpha" }, Documents(PWSearch.SearchForDocumentsByQueryIdMinMemory(3, true)));
            // An unknown saved search gives an empty table rather than an exception.
            Assert.Equal(0, PWSearch.SearchForDocumentsByQueryNameMinMemory("No Such Search", true).Rows.Count);
        }

        /// <summary>
        /// Zero means not found. The lowercase name still finds search 1; the personal search 2 is
        /// found only with bIsPersonal true and only for admin; and a shared search must be given
        /// with its folder path, so a wrong path finds nothing.
        /// </summary>
        [Theory]
        [InlineData("admin", "all drawings", false, 1)]
        [InlineData("admin", "Projects/My Reports", true, 2)]
        [InlineData("admin", "Projects/Alpha/Alpha Specs", false, 3)]
        [InlineData("admin", "Projects/My Reports", false, 0)]
        [InlineData("jsmith", "Projects/My Reports", true, 0)]
        [InlineData("admin", "Nowhere/Alpha Specs", false, 0)]
        public void SavedSearchIdsAreFoundAmongTheUsersOwnOrTheSharedOnes(string sUser, string sSearchName, bool bIsPersonal, int iExpectedId)
        {
            Session.Start(sUser);
            Assert.Equal(iExpectedId, SavedSearches.GetSearchId(sSearchName, bIsPersonal));
        }
    }
}
