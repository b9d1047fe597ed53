using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace MelleRen
{
  /// <summary>
  /// The splash shown at start and from Help > Info: the logo, the program name and its version.
  /// </summary>
  public class frmInfoscreen : Form
  {
    public frmInfoscreen()
    {
      var logo = new PictureBox
      {
        Image = Properties.Resources.QUALAREL_electronic_Logo,
        SizeMode = PictureBoxSizeMode.Zoom,
        Dock = DockStyle.Top,
        Height = 120,
        BackColor = SystemColors.ControlLightLight
      };
      var name = new Label
      {
        Text = "MelleRen " + Assembly.GetExecutingAssembly().GetName().Version,
        Font = new Font(Font.FontFamily, 14f, FontStyle.Bold),
        TextAlign = ContentAlignment.MiddleCenter,
        Dock = DockStyle.Fill
      };
      Text = "MelleRen";
      ClientSize = new Size(360, 180);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;
      Controls.Add(name);
      Controls.Add(logo);
    }
  }
}
