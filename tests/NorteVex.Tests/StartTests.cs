/*
 * Checks that Main opens a receive window and a send window when shown, that both close on their
 * own, and that its timer opens neither while Program's run flags say a run is on.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace NorteVex.Tests
{
    public class StartTests
    {
        [Fact]
        public void Main_OpensReceiveAndSendWindows_OnlyWhileNoRunIsOn()
        {
            Helpers.Reset();
            using (Main frmMain = new Main())
            {
                frmMain.Show();
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is ReceiveEmail);
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is SendEmail);
                Assert.True(Helpers.Pump(() => Application.OpenForms.Count == 1));

                // Reset clears these flags again before the next test.
                Program.isReceivingEmail = Program.isSendingEmail = true;
                typeof(Main).GetMethod("timer1_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frmMain, new object[] { null, EventArgs.Empty });
                Assert.Single(Application.OpenForms.Cast<Form>());
            }
        }
    }
}
