/*
 * Builds WPF Style objects in code for DataGrid column headers, cells and the TextBlocks inside
 * cells, plus a helper that restyles one realized row. Most factories follow one pattern: take a
 * base style, either a resource found from the grid (such as "DataGridCellStyle") or the grid's
 * current ColumnHeaderStyle. They then add an alignment setter chosen by iAlign (0 left, 1 right,
 * 2 center) and padding. The summary columns Durchschnitt, % OberKat., % Summe, Saldo and Summe
 * get a bold font or a fixed background. Colours that depend on data are not computed here:
 * setters and DataTriggers bind to the cell text or to a path on the row item through converters
 * and compare the result with fixed values. Header brushes come from Global.grdCustom and one cell
 * base depends on Global.gModus; both are read when a style is built, so assigning them later does
 * not change styles already built.
 */
using System;
using Mibelix.Banco.Parser;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Mibelix.Banco.Grids
{
	public static class MibelixStyles
	{
		#region  Styles

		/// <summary>
		/// Plain TextBlock style: long text is cut with an ellipsis instead of wrapping or
		/// overflowing, and 3 units of margin keep it off the left and right cell edges.
		/// </summary>
		public static Style StandardElementStyle()
		{
			Style h = new Style(typeof(TextBlock));
			h.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
			h.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0)));
			return h;
		}

		/// <summary>
		/// Grid-wide header style. The base "GridColumnHeaderStyle" is looked up from the grid up
		/// through its resource scopes; if nothing is found, TryFindResource yields null and the
		/// style has no base.
		/// </summary>
		public static Style GridHeaderStyle(DataGrid grd)
		{

			Style h = new Style
			{
				TargetType = typeof(DataGridColumnHeader),
				BasedOn = grd.TryFindResource("GridColumnHeaderStyle") as Style
			};
			h.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));

			// Normal background, divider line and text colour come from the shared
			// Global.grdCustom settings; the hover trigger below swaps only the background for the
			// highlighted brush.
			h.Setters.Add(new Setter(Control.BackgroundProperty, Global.grdCustom.Tabellenkopf));
			h.Setters.Add(new Setter(Control.BorderBrushProperty, Global.grdCustom.Tabellenkopflinie));
			h.Setters.Add(new Setter(Control.ForegroundProperty, Global.grdCustom.TextFarbe));
			Trigger t = new Trigger {
				Property = UIElement.IsMouseOverProperty,
				Value = true
			};
			t.Setters.Add(new Setter(Control.BackgroundProperty, Global.grdCustom.TabellenkopfMarkiert));
			h.Triggers.Add(t);
			return h;

		}

		/// <summary>
		/// Per-column header style that adds only content alignment on top of whatever Style object
		/// grd.ColumnHeaderStyle holds at call time. Setting ColumnHeaderStyle to a different
		/// object afterwards is not picked up by styles built earlier.
		/// </summary>
		public static Style DataGridHeaderStyle(DataGrid grd, int iAlign, bool bAlign = true)
		{

			Style h = new Style
			{
				TargetType = typeof(DataGridColumnHeader),
				BasedOn = grd.ColumnHeaderStyle
			};

			// With bAlign false, or with an iAlign other than 0, 1 or 2, no setter is added and
			// the result only inherits the base header style.
			if (bAlign == true)
			{
				switch (iAlign)
				{
					case 0:
						h.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
						break;
					case 1:
						h.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
						break;
					case 2:
						h.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
						break;
				}
			}

			return h;
		}

		/// <summary>
		/// Returns one alignment setter for the caller to add to its own style. Unlike the switches
		/// elsewhere in this class, unknown codes fall back to Left, so iAlign 5 gives
		/// TextAlignment.Left rather than no setter.
		/// </summary>
		public static Setter AddDataGridAlignment(int iAlign)
		{
			switch (iAlign)
			{
				case 0:
					return new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left);
				case 1:
					return new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right);
				case 2:
					return new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center);
				default:
					return new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left);
			}
		}

		/// <summary>
		/// TextBlock style for ordinary cell text: iAlign-style alignment (no setter for codes
		/// outside 0 to 2), vertical centring inside the cell, 3 units of side padding and ellipsis
		/// trimming.
		/// </summary>
		public static Style StandardDataGridCellStyle(DataGrid grd, int Align)
		{
			Style h = new Style(typeof(TextBlock));

			switch (Align)
			{
				case 0:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
					break;
				case 1:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
					break;
				case 2:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
					break;
			}

			h.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(3, 0, 3, 0)));
			h.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));

			return h;
		}

		/// <summary>
		/// TextBlock style for value cells. Summary columns, and the last column when bLastColumn
		/// is set, are bold. With bBetrag the text colour is derived from the text itself.
		/// </summary>
		public static Style GetDataGridCellStyle(Binding bind, string sBind, int iAlign, bool bLastColumn = false, bool bBetrag = true)
		{
			Style h = new Style(typeof(TextBlock));

			// sBind is compared exactly, including case, spaces and the percent sign; any other
			// column name keeps the normal weight.
			switch (sBind)
			{
				case "Durchschnitt":
				case "% OberKat.":
				case "% Summe":
				case "Saldo":
				case "Summe":
					h.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
					break;
			}


			if (bBetrag == true)
			{
				Setter set = new Setter();
				set.Property = TextBlock.ForegroundProperty;

				// Binds Foreground to this TextBlock's own Text through BetragColorConverter,
				// passing the column name as parameter, so the colour follows the displayed string
				// whenever it changes.
				Binding trigBind = new Binding
				{
					RelativeSource = RelativeSource.Self,
					Path = new PropertyPath(TextBlock.TextProperty),
					Converter = new BetragColorConverter(),
					ConverterParameter = sBind
				};

				set.Value = trigBind;
				h.Setters.Add(set);
			}

			switch (iAlign)
			{
				case 0:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
					break;
				case 1:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
					break;
				case 2:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
					break;
			}

			h.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(3, 0, 3, 0)));
			h.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));

			// A summary column that is also the last column simply gets a second bold setter with
			// the same value.
			if (bLastColumn == true)
			{
				h.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
			}

			return h;

		}

		/// <summary>
		/// Cell style whose base depends on the global mode: Rechnungen mode uses
		/// "RechnungDataGridCellStyle", every other mode uses "DataGridCellStyle".
		/// </summary>
		public static Style DataGridBackgroundStyle(DataGrid grd, int Index, string Name, int iAlign, SolidColorBrush scb)
		{
			Style h = new Style(typeof(DataGridCell));

            if (Global.gModus == MibelixGridBase.eModus.Rechnungen)
                h.BasedOn = grd.TryFindResource("RechnungDataGridCellStyle") as Style;            
            else
                h.BasedOn = grd.TryFindResource("DataGridCellStyle") as Style;
			
			// Only the first column (Index 0) is painted with scb, with border brush equal to the
			// background and zero border thickness so no cell lines show; other columns keep the
			// base look.
			if (Index == 0)
			{
				h.Setters.Add(new Setter(Control.BackgroundProperty, scb));
				h.Setters.Add(new Setter(Control.BorderBrushProperty, scb));
				h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
			}

			// TextAlignment is set on the cell rather than on a TextBlock; because this property
			// is inherited, the text inside the cell takes it on. Here it is always Left, whatever
			// iAlign says.
			h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));

			return h;

		}

		/// <summary>
		/// Cell style for evaluation grids. The first column and the summary columns are painted
		/// with scb and keep that brush with black text when focused; other columns keep the base
		/// look. Hover only sets an arrow cursor for those painted cells.
		/// </summary>
		public static Style DataGridAuswBackgroundStyle(DataGrid grd, int Index, string Name, int iAlign, SolidColorBrush scb)
		{
			Style h = new Style(typeof(DataGridCell));

			h.BasedOn = grd.TryFindResource("DataGridCellStyle") as Style;

			Trigger t = new Trigger
			{
				Property = UIElement.IsMouseOverProperty,
				Value = true
			};

			Trigger t1 = new Trigger
			{
				Property = UIElement.IsFocusedProperty,
				Value = true
			};

			// Column 0 uses a transparent border while summary columns use scb as border, so
			// column 0 is the one case where the base background can show through the border area.
			if (Index == 0)
			{
				h.Setters.Add(new Setter(Control.BackgroundProperty, scb));
				h.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
				h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));

				t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));

				t1.Setters.Add(new Setter(Control.BackgroundProperty, scb));
				t1.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
			}
			else
			{
				switch (Name)
				{
					case "Durchschnitt":
					case "% OberKat.":
					case "% Summe":
					case "Saldo":
					case "Summe":
						h.Setters.Add(new Setter(Control.BackgroundProperty, scb));
						h.Setters.Add(new Setter(Control.BorderBrushProperty, scb));
						h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));

						t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));

						t1.Setters.Add(new Setter(Control.BackgroundProperty, scb));
						t1.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
						break;
				}

			}

			switch (iAlign)
			{
				case 0:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
					break;
				case 1:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
					break;
				case 2:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
					break;
			}



			// The triggers are added even when they hold no setters (an ordinary column here), in
			// which case they have no effect.
			h.Triggers.Add(t);
			h.Triggers.Add(t1);

			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));

			return h;
		}

		/// <summary>
		/// Cell style whose Background comes from a converter applied to the cell's own text. The
		/// outer extra braces only form a block and change nothing.
		/// </summary>
		public static Style GetDataGridCellColorStyle(DataGrid grd, string sBind, string mKey = "")
		{
			{
				Style h = new Style(typeof(DataGridCell));

				h.BasedOn = grd.TryFindResource("DataGridCellStyle") as Style;



				Setter bSet = new Setter();
				bSet.Property = Control.BackgroundProperty;

				// Path "Content.Text" assumes the cell content is an element with a Text property,
				// such as a TextBlock; otherwise the binding produces no value and the background
				// stays as the base style sets it.
				Binding bind = new Binding
				{
					RelativeSource = RelativeSource.Self,
					Path = new PropertyPath("Content.Text")
				};
				// mKey is compared with the enum name "DepotChart", so only that exact string
				// selects CellColorConverter; the default empty string and every other key use
				// UmsFlagToColorConverter.
				if (mKey == MibelixGridBase.eModus.DepotChart.ToString()) bind.Converter = new CellColorConverter();
				else bind.Converter = new UmsFlagToColorConverter();
				bind.ConverterParameter = sBind;
				bSet.Value = bind;

				h.Setters.Add(bSet);

				h.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
				h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
				h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));

				return h;
			}
		}

		/// <summary>
		/// TextBlock variant of the colour style: both Foreground and Background are bound to the
		/// TextBlock's own Text, each through its own converter instance of the same type with the
		/// same column-name parameter.
		/// </summary>
		public static Style GetHGDataGridCellColorStyle(DataGrid grd, string sBind, string mKey = "")
		{
			Style h = new Style(typeof(TextBlock));


			Setter bSet = new Setter();
			bSet.Property = TextBlock.ForegroundProperty;

			Binding bind = new Binding
			{
				RelativeSource = RelativeSource.Self,
				Path = new PropertyPath(TextBlock.TextProperty)
			};
			// Same key test as in GetDataGridCellColorStyle: only the exact "DepotChart" name
			// switches to CellColorConverter.
			if (mKey == MibelixGridBase.eModus.DepotChart.ToString()) bind.Converter = new CellColorConverter();
			else bind.Converter = new UmsFlagToColorConverter();
			bind.ConverterParameter = sBind;
			bSet.Value = bind;

			h.Setters.Add(bSet);

			Setter bSet1 = new Setter();
			bSet1.Property = TextBlock.BackgroundProperty;

			Binding bind1 = new Binding
			{
				RelativeSource = RelativeSource.Self,
				Path = new PropertyPath(TextBlock.TextProperty)
			};
			if (mKey == MibelixGridBase.eModus.DepotChart.ToString()) bind1.Converter = new CellColorConverter();
			else bind1.Converter = new UmsFlagToColorConverter();
			bind1.ConverterParameter = sBind;
			bSet1.Value = bind1;

			h.Setters.Add(bSet1);

			return h;
		}

		/// <summary>
		/// Cell style that turns the text red when IsBetragNegative, applied to the row's value at
		/// the caller's binding path, returns true.
		/// </summary>
		public static Style GetDataGridCellStyle(DataGrid grd, Binding bind, string sBind, int iAlign)
		{
			{
				Style h = new Style(typeof(DataGridCell));

				h.BasedOn = grd.TryFindResource("DataGridCellStyle") as Style;

				DataTrigger dtr = new DataTrigger();

				// No Source is set, so the path from bind is resolved against the cell's
				// DataContext, i.e. the row item, not the displayed text. Only the Path is copied
				// from bind; its converter and other settings are not used here.
				Binding trigBind = new Binding();
				trigBind.Converter = new IsBetragNegative();
				trigBind.Path = bind.Path;
				trigBind.ConverterParameter = sBind;

				dtr.Binding = trigBind;
				// DataTrigger compares the converter result with the boolean true; any other
				// result, including false or a string "True", leaves the base foreground.
				dtr.Value = true;

				Setter set = new Setter();
				set.Property = DataGridCell.ForegroundProperty;
				set.Value = Brushes.Red;

				dtr.Setters.Add(set);

				h.Triggers.Add(dtr);

				switch (iAlign)
				{
					case 0:
						h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
						break;
					case 1:
						h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
						break;
					case 2:
						h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
						break;
				}

				return h;
			}
		}

		/// <summary>
		/// Cell style coloured by the sign code from GetDepotDiffVorzeichen on the row item's
		/// value: 1 gives green, -1 gives red, and any other result (for example 0) keeps the base
		/// foreground.
		/// </summary>
		public static Style GetDepotGridCellStyle(DataGrid grd, Binding bind, string sBind, int iAlign)
		{
			{
				Style h = new Style(typeof(DataGridCell));

				h.BasedOn = grd.TryFindResource("DataGridCellStyle") as Style;

				DataTrigger dtrGreen = new DataTrigger();
				DataTrigger dtrRed = new DataTrigger();

				// One Binding object serves both DataTriggers, so the converter result is tested
				// against 1 and against -1 from the same source path.
				Binding trigBind = new Binding();
				trigBind.Converter = new GetDepotDiffVorzeichen();
				trigBind.Path = bind.Path;
				trigBind.ConverterParameter = sBind;

				dtrGreen.Binding = trigBind;
				// The trigger values are boxed ints, so the converter must return int 1 or -1 for
				// a match; a double 1.0 or a string "1" does not match.
				dtrGreen.Value = 1;

				Setter setGreen = new Setter();
				setGreen.Property = DataGridCell.ForegroundProperty;
				setGreen.Value = Brushes.Green;

				dtrGreen.Setters.Add(setGreen);

				h.Triggers.Add(dtrGreen);

				dtrRed.Binding = trigBind;
				dtrRed.Value = -1;

				Setter setRed = new Setter();
				setRed.Property = DataGridCell.ForegroundProperty;
				setRed.Value = Brushes.Red;

				dtrRed.Setters.Add(setRed);

				h.Triggers.Add(dtrRed);

				switch (iAlign)
				{
					case 0:
						h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
						break;
					case 1:
						h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
						break;
					case 2:
						h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
						break;
				}

				h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));

				return h;
			}
		}

		/// <summary>
		/// Cell style coloured by GetSammelColor on the row item's value: result 1 gives red,
		/// result 0 gives black, any other result keeps the base foreground. Like the depot style,
		/// both triggers share one binding and compare against boxed ints.
		/// </summary>
		public static Style GetSammelGridCellStyle(DataGrid grd, Binding bind, string sBind, int iAlign)
		{
			Style h = new Style(typeof(DataGridCell));

			h.BasedOn = grd.TryFindResource("DataGridCellStyle") as Style;

			DataTrigger dtrNeg = new DataTrigger();
			DataTrigger dtrPos = new DataTrigger();

			Binding trigBind = new Binding();
			trigBind.Converter = new GetSammelColor();
			trigBind.Path = bind.Path;
			trigBind.ConverterParameter = sBind;

			dtrNeg.Binding = trigBind;
			dtrNeg.Value = 1;

			Setter setNeg = new Setter();
			setNeg.Property = DataGridCell.ForegroundProperty;
			setNeg.Value = Brushes.Red;

			dtrNeg.Setters.Add(setNeg);

			h.Triggers.Add(dtrNeg);

			dtrPos.Binding = trigBind;
			dtrPos.Value = 0;

			Setter setPos = new Setter();
			setPos.Property = DataGridCell.ForegroundProperty;
			setPos.Value = Brushes.Black;

			dtrPos.Setters.Add(setPos);

			h.Triggers.Add(dtrPos);

			switch (iAlign)
			{
				case 0:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
					break;
				case 1:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
					break;
				case 2:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
					break;
			}

			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));

			return h;
		}

		/// <summary>
		/// Link-like TextBlock style: always underlined; on hover the text turns blue and the
		/// cursor becomes a hand.
		/// </summary>
		public static Style DataGridUnderlineStyle(int iAlign)
		{

			Style h = new Style
			{
				TargetType = typeof(TextBlock)
			};

			h.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Underline));

			Trigger t = new Trigger
			{
				Property = UIElement.IsMouseOverProperty,
				Value = ((bool)(true))
			};

			// Control.ForegroundProperty and TextBlock.ForegroundProperty are the same dependency
			// property, registered by TextElement and added as owner by both classes, so this
			// setter applies to the TextBlock.
			t.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Blue));
			t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));

			h.Triggers.Add(t);

			switch (iAlign)
			{
				case 0:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
					break;
				case 1:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
					break;
				case 2:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
					break;
			}

			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));

			return h;
		}

		/// <summary>
		/// Overload of DataGridBackgroundStyle with a selection brush. Column 0 and summary columns
		/// are painted with scb and show an arrow cursor. Every other column gets a hand cursor and
		/// SelectedBrush with black text when focused, marking it as clickable.
		/// </summary>
		public static Style DataGridBackgroundStyle(DataGrid grd, int Index, string Name, int iAlign, SolidColorBrush scb, SolidColorBrush SelectedBrush)
		{
			Style h = new Style(typeof(DataGridCell));

			h.BasedOn = grd.TryFindResource("DataGridCellStyle") as Style;

			Trigger t = new Trigger
			{
				Property = UIElement.IsMouseOverProperty,
				Value = true
			};

			Trigger t1 = new Trigger
			{
				Property = UIElement.IsFocusedProperty,
				Value = true
			};

			if (Index == 0)
			{
				h.Setters.Add(new Setter(Control.BackgroundProperty, scb));
				h.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
				h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));

				t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));

				t1.Setters.Add(new Setter(Control.BackgroundProperty, scb));
				t1.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
			}
			else
			{
				switch (Name)
				{
					case "Durchschnitt":
					case "% OberKat.":
					case "% Summe":
					case "Saldo":
					case "Summe":
						h.Setters.Add(new Setter(Control.BackgroundProperty, scb));
						h.Setters.Add(new Setter(Control.BorderBrushProperty, scb));
						h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));

						t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));

						t1.Setters.Add(new Setter(Control.BackgroundProperty, scb));
						t1.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
						break;
					// Ordinary columns keep the base background but lose their border thickness,
					// so borders look the same as in the painted columns.
					default:
						h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));

						t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));

						t1.Setters.Add(new Setter(Control.BackgroundProperty, SelectedBrush));
						t1.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
						break;
				}

			}

			switch (iAlign)
			{
				case 0:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
					break;
				case 1:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
					break;
				case 2:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
					break;
			}



			h.Triggers.Add(t);
			h.Triggers.Add(t1);

			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));

			return h;
		}

		/// <summary>
		/// TextBlock counterpart of the evaluation cell styles with colour brushes. Summary columns
		/// get scb as background with an arrow cursor; all other columns get a hand cursor and
		/// SelectedBrush while focused. bLastColumn adds bold.
		/// </summary>
		public static Style GetDataGridAuswCellStyle(Binding bind, string sBind, int iAlign, SolidColorBrush scb, SolidColorBrush SelectedBrush, bool bLastColumn = false)
		{
			Style h = new Style(typeof(TextBlock));

			Trigger t = new Trigger
			{
				Property = UIElement.IsMouseOverProperty,
				Value = true
			};

			Trigger t1 = new Trigger
			{
				Property = UIElement.IsFocusedProperty,
				Value = true
			};

			switch (sBind)
			{
				case "Durchschnitt":
				case "% OberKat.":
				case "% Summe":
				case "Saldo":
				case "Summe":
					h.Setters.Add(new Setter(Control.BackgroundProperty, scb));
					h.Setters.Add(new Setter(Control.BorderBrushProperty, scb));
					h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));

					t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));

					t1.Setters.Add(new Setter(Control.BackgroundProperty, scb));
					t1.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
					break;

				default:
					h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));

					t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));

					t1.Setters.Add(new Setter(Control.BackgroundProperty, SelectedBrush));
					t1.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));
					break;
			}

			switch (iAlign)
			{
				case 0:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
					break;
				case 1:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
					break;
				case 2:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
					break;
			}

			h.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(3, 0, 3, 0)));
			h.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));

			h.Triggers.Add(t);
			h.Triggers.Add(t1);

			if (bLastColumn == true)
			{
				h.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
			}

			return h;

		}

		/// <summary>
		/// TextBlock style for evaluation cells without colours: only bold for summary columns or
		/// the last column, plus alignment, vertical centring, padding and trimming.
		/// </summary>
		public static Style GetDataGridAuswCellStyle(Binding bind, string sBind, int iAlign, bool bLastColumn = false)
		{
			Style h = new Style(typeof(TextBlock));


			switch (sBind)
			{
				case "Durchschnitt":
				case "% OberKat.":
				case "% Summe":
				case "Saldo":
				case "Summe":
					h.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
					break;
			}

			switch (iAlign)
			{
				case 0:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
					break;
				case 1:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
					break;
				case 2:
					h.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
					break;
			}

			h.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
			h.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(3, 0, 3, 0)));
			h.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));

			if (bLastColumn == true)
			{
				h.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
			}

			return h;

		}

		/// <summary>
		/// Recolours one row after it is displayed. The row gets brush scb and a row style (bold or
		/// plain, based on "DataGridRowStyle"), and each of its cells gets a style painted with
		/// scb.
		/// </summary>
		public static void ChangeCellStylesForRow(DataGrid grd, int row, Brush scb, bool bBold = false)
		{
			// ContainerFromIndex returns null when the row has not been generated, for example
			// when it is scrolled out of a virtualized grid; in that case nothing changes.
			DataGridRow r = grd.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;

			if (r != null)
			{
				r.Background = scb;

				Style grdStyle = new Style();
				if (bBold == true)
				{
					// BoldStyle with bCell false targets DataGridRow, so it can be assigned to
					// r.Style; the FontWeight it sets is inherited by the text in the row's cells.
					grdStyle = BoldStyle(grd, false);
				}
				else
				{
					grdStyle.TargetType = typeof(DataGridRow);
					grdStyle.BasedOn = grd.TryFindResource("DataGridRowStyle") as Style;
				}

				Style h = new Style(typeof(DataGridCell));

				Trigger t = new Trigger
				{
					Property = UIElement.IsMouseOverProperty,
					Value = true
				};

				Trigger t1 = new Trigger
				{
					Property = UIElement.IsFocusedProperty,
					Value = true
				};

				h.Setters.Add(new Setter(Control.BackgroundProperty, scb));
				h.Setters.Add(new Setter(Control.BorderBrushProperty, scb));
				h.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));

				t.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));

				t1.Setters.Add(new Setter(Control.BackgroundProperty, scb));
				t1.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Black));

				r.Style = grdStyle;

				// The cells of a row are containers generated by the row's DataGridCellsPresenter,
				// so the presenter is searched for in the row's visual tree before the cells can
				// be reached by column index.
				DataGridCellsPresenter dgp = FindVisualChild<DataGridCellsPresenter>(r);
				DataGridCell dgc = null;

				if (dgp != null)
				{
					// Column positions 0 to Columns.Count - 1 are mapped to cell containers
					// through the presenter's own generator; every cell of the row receives the
					// same shared style object h.
					for (int i = 0; i < grd.Columns.Count; i++)
					{
						dgc = dgp.ItemContainerGenerator.ContainerFromIndex(i) as DataGridCell;
						dgc.Style = h;
					}
				}
			}
		}

		/// <summary>
		/// Depth-first search of the visual tree for the first descendant of the requested type;
		/// the type parameter named ScrollViewer stands for any DependencyObject type. A null start
		/// object, or a tree with no match, gives null.
		/// </summary>
		public static ScrollViewer FindVisualChild<ScrollViewer>(DependencyObject depObj) where ScrollViewer : DependencyObject
		{
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					// Each child is tested before its own subtree is searched, so the match
					// nearest the top along the first branch wins over deeper or later ones.
					if (child != null && child is ScrollViewer)
					{
						return (ScrollViewer)child;
					}

					ScrollViewer childOfChild = FindVisualChild<ScrollViewer>(child);
					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Builds a bold style for a cell (default) or for a row, based on the matching
		/// "DataGridCellStyle" or "DataGridRowStyle" resource found from the grid; TargetType is
		/// set first so it fits where the style is assigned.
		/// </summary>
		private static Style BoldStyle(DataGrid grd, bool bCell = true)
		{
			Style h = new Style();

			if (bCell == true)
			{
				h.TargetType = typeof(DataGridCell);
				h.BasedOn = grd.TryFindResource("DataGridCellStyle") as Style;
			}
			else
			{
				h.TargetType = typeof(DataGridRow);
				h.BasedOn = grd.TryFindResource("DataGridRowStyle") as Style;
			}

			// The TextBlock FontWeight property is the inherited TextElement property, so setting
			// it on a cell or row container makes the text inside bold.
			h.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));

			return h;
		}
	}
}
