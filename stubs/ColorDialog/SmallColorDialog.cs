// Stand-in for ColorDialog.SmallColorDialog (ColorDialog library): a plain small dialog window in
// which a line's colour (as #AARRGGBB) and thickness are changed, then confirmed or cancelled.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorDialog
{
    public class SmallColorDialog : Window
    {
        private readonly TextBox m_objColorBox = new TextBox { Width = 90 };
        private readonly Slider m_objThicknessSlider = new Slider { Minimum = 1, Maximum = 5, IsSnapToTickEnabled = true, TickFrequency = 1, Width = 90 };
        private readonly TextBlock m_objThicknessLabel = new TextBlock { Text = "Thickness" };
        private readonly Button m_objOKButton = new Button { Content = "OK", IsDefault = true, MinWidth = 60 };
        private readonly Button m_objCancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 60 };

        public Color SelectedColor { get; private set; }

        public int SelectedThickness { get; private set; }

        public SmallColorDialog(Color objColor, int iThickness)
        {
            SelectedColor = objColor;
            SelectedThickness = iThickness;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            m_objColorBox.Text = objColor.ToString();
            m_objThicknessSlider.Value = iThickness;
            m_objOKButton.Click += OKButton_Click;

            StackPanel objButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            objButtons.Children.Add(m_objOKButton);
            objButtons.Children.Add(m_objCancelButton);
            StackPanel objPanel = new StackPanel { Margin = new Thickness(8) };
            objPanel.Children.Add(m_objColorBox);
            objPanel.Children.Add(m_objThicknessLabel);
            objPanel.Children.Add(m_objThicknessSlider);
            objPanel.Children.Add(objButtons);
            Content = objPanel;
        }

        public void SetLanguage(string strOK, string strCancel, string strTitle, string strThickness)
        {
            m_objOKButton.Content = strOK;
            m_objCancelButton.Content = strCancel;
            Title = strTitle;
            m_objThicknessLabel.Text = strThickness;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedColor = (Color)ColorConverter.ConvertFromString(m_objColorBox.Text);
            }
            catch (System.FormatException)
            {
                m_objColorBox.Focus();
                return;
            }
            SelectedThickness = (int)m_objThicknessSlider.Value;
            DialogResult = true;
        }
    }
}
