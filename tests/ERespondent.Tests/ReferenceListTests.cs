/*
 * Tests the two reference lists. For directions, Fill sets the private text boxes of
 * DirectionEnergySaveAddEdit by reflection and clicks its OK button. Built with the window alone
 * the dialog adds an entry; built with a grid row it edits that row, and SaveDirections stores the
 * list. For OKPO, OkpoList.Apply adds an entry when given null and edits the given entry
 * otherwise, returning null on success or an error text.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ERespondent.DAL;
using ERespondent.FRM;
using Xunit;

namespace ERespondent.Tests
{
    public class ReferenceListTests
    {
        private static void Fill(DirectionEnergySaveAddEdit dialog, string code, string name, string unit)
        {
            dialog.Show();
            foreach (var box in new[] { Tuple.Create("textBoxKod", code), Tuple.Create("textBoxNameDir", name), Tuple.Create("textBoxUnit", unit) })
            {
                ((TextBox)typeof(DirectionEnergySaveAddEdit).GetField(box.Item1, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = box.Item2;
            }
            ((Button)typeof(DirectionEnergySaveAddEdit).GetField("buttonOk", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
        }

        [Fact]
        public void DialogOkAddsAndEditsSavedDirections()
        {
            TestDb.Fresh();
            var window = new DirectionEnergySave();
            window.Show();
            Fill(new DirectionEnergySaveAddEdit(window), "2100", "Утепление зданий", "м2");
            // Column 1 holds the direction code; 1100 is edited into 1101, so no 1100 remains
            // after saving.
            var row = window.dataGridViewDirections.Rows.Cast<DataGridViewRow>().First(r => Equals(r.Cells[1].Value, 1100));
            Fill(new DirectionEnergySaveAddEdit(window, row), "1101", "Новое оборудование", "шт.");
            window.SaveDirections();
            window.Hide();

            var saved = new DbAccess().GetDestinationSave();
            Assert.Equal("Утепление зданий", saved.Single(d => d.CodeDirection == 2100).DestinationsSave);
            Assert.Equal("Новое оборудование", saved.Single(d => d.CodeDirection == 1101).DestinationsSave);
            Assert.DoesNotContain(saved, d => d.CodeDirection == 1100);
        }

        [Fact]
        public void OkpoWindowAddsDeletesUnsavedEntriesEditsAndSaves()
        {
            TestDb.Fresh();
            var window = new OkpoList();
            Assert.Null(window.Apply(null, "100", "Первая"));
            Assert.Null(window.Apply(null, "200", "Вторая"));
            Assert.Null(window.Apply(null, "300", "Третья"));
            // A duplicate code is refused with a message and not added.
            Assert.Equal("Запись с таким кодом ОКПО уже существует.", window.Apply(null, "100", "Дубль"));
            // Code 300 is deleted before it was ever saved, so the save must simply leave it out.
            window.Delete(window.gridOkpo.Rows.Cast<DataGridViewRow>().Select(r => (Entity.OKPO)r.DataBoundItem).Single(o => o.CodeOKPO == 300));
            window.SaveOrganizations();
            window = new OkpoList();
            // A second window edits the saved entry 200, changing its code to 250 as well as its
            // name.
            Assert.Null(window.Apply(new DbAccess().GetAllOKPO().Single(o => o.CodeOKPO == 200), "250", "Вторая, новое имя"));
            window.SaveOrganizations();

            var saved = new DbAccess().GetAllOKPO().OrderBy(o => o.CodeOKPO).Select(o => o.CodeOKPO + " " + o.NameOrganization);
            Assert.Equal(new[] { "100 Первая", "250 Вторая, новое имя" }, saved.ToArray());
        }
    }
}
