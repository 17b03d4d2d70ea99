/*
 * Draws a Code39 barcode for the BarCodeData string onto MyCanvas as filled rectangles and shows
 * the uppercased text in MyText. Each change of BarCodeData fires the callback, which regenerates
 * the drawing. The Barcodes encoder turns the text into a string of 't' (narrow) and 'w' (wide)
 * elements. The total width in narrow units is summed, and the canvas width is split evenly across
 * it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OrderProcess.Views
{
	public partial class LargeBarcode : UserControl
	{
		public static readonly DependencyProperty BarCodeDataProperty = DependencyProperty.Register("BarCodeData", typeof(string), typeof(LargeBarcode),
		    new PropertyMetadata(new PropertyChangedCallback(LargeBarcode.BarCodeData_changed)));

		public LargeBarcode()
		{
			this.InitializeComponent();
		}

		protected void GenerateBarCode()
		{
			// Canvas Width defaults to NaN, and NaN > 0 is false, so nothing is drawn unless the
			// width is set explicitly.
			if (MyCanvas.Width > 0)
			{
				Barcodes b = new Barcodes();
				b.CheckDigit = Barcodes.YesNoEnum.No;
				b.BarcodeType = Barcodes.BarcodeEnum.Code39;
				b.Data = (!string.IsNullOrEmpty(BarCodeData)) ? BarCodeData.ToUpper() : "";
				b.encode();
				string coded = b.EncodedData;

				MyText.Text = (!string.IsNullOrEmpty(BarCodeData)) ? BarCodeData.ToUpper() : "";
				int narrowUnits = 0;
				for (int i = 0; i < coded.Length; i++)
				{
					if (coded[i] == 't') narrowUnits++;

					else if (coded[i] == 'w') narrowUnits += 3;
				}

				// Width of one narrow unit; with the 300-wide canvas and 100 units each narrow bar
				// is 3 wide and each wide bar 9. When no 't' or 'w' is present, narrowUnits is zero and
				// this divides by zero.
				float narrowWidth = (float)(MyCanvas.Width / narrowUnits);

				double posx = 0;
				// Elements alternate black and white, starting with black. The toggle runs for
				// every character, so any character other than 't' or 'w' flips the colour without
				// drawing anything. For example, a canvas width of 300 and coded "tw" give
				// narrowWidth 75: a black bar 75 wide at 0, then a white bar 225 wide at 75.
				int pattern = 0;

				// Removes the previous barcode so that redraws do not stack rectangles.
				MyCanvas.Children.Clear();
				for (int i = 0; i < coded.Length; i++)
				{
					Brush color;
					if (pattern == 0)
					{
						color = new SolidColorBrush(Colors.Black);
					}
					else
					{
						color = new SolidColorBrush(Colors.White);
					}

					if (coded[i] == 't')
					{
						Rectangle rect = new Rectangle();
						rect.Fill = color;
						rect.Width = narrowWidth;
						rect.Height = MyCanvas.Height;
						rect.SetValue(Canvas.LeftProperty, posx);
						rect.SetValue(Canvas.TopProperty, (double)0);
						MyCanvas.Children.Add(rect);
						posx += narrowWidth;
					}
					else if (coded[i] == 'w')
					{
						Rectangle rect = new Rectangle();
						rect.Fill = color;
						rect.Width = 3f * narrowWidth;
						rect.Height = MyCanvas.Height;
						rect.SetValue(Canvas.LeftProperty, posx);
						rect.SetValue(Canvas.TopProperty, (double)0);
						MyCanvas.Children.Add(rect);
						posx += 3f * narrowWidth;
					}

					if (pattern == 0)
					{
						pattern = 1;
					}
					else
					{
						pattern = 0;
					}
				}
			}
		}

		public string BarCodeData
		{
			get { return (string)GetValue(BarCodeDataProperty); }
			set { SetValue(BarCodeDataProperty, value); }
		}


		public static void BarCodeData_changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			LargeBarcode barCode = (LargeBarcode)sender;
			barCode.GenerateBarCode();
		}
	}
}
