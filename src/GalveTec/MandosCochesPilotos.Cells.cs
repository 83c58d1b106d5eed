namespace GalveTec;

public partial class MandosCochesPilotos : System.Windows.Window, System.Windows.Markup.IComponentConnector {

    private System.Windows.UIElement BuildMandoTile(GalveTec.Models.Mando mando) {
        var handler = new GalveTec.MandosCochesPilotos.ColorPickHandler();
        handler.mando = mando;
        handler.owner = this;
        try {
            handler.color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(handler.mando.Color);
        }
        catch {
            handler.color = System.Windows.Media.Colors.White;
        }
        System.Windows.Controls.Border outer = new System.Windows.Controls.Border{
            Background = System.Windows.Media.Brushes.Transparent
        };
        outer.Margin = new System.Windows.Thickness(0.0);
        outer.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        outer.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        outer.Padding = new System.Windows.Thickness(1.0);
        System.Windows.Controls.Border frame = new System.Windows.Controls.Border{
            BorderBrush = System.Windows.Media.Brushes.Yellow,
            BorderThickness = new System.Windows.Thickness(1.0),
            Background = System.Windows.Media.Brushes.White,
            CornerRadius = new System.Windows.CornerRadius(GalveTec.Common.UIConstants.CORNER_RADIUS)
        };
        frame.Width = GalveTec.Common.UIConstants.COLOR_CONTAINER_SIZE;
        frame.Height = GalveTec.Common.UIConstants.COLOR_CONTAINER_SIZE;
        frame.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        frame.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        frame.Cursor = System.Windows.Input.Cursors.Hand;
        System.Runtime.CompilerServices.DefaultInterpolatedStringHandler tooltipBuilder = new System.Runtime.CompilerServices.DefaultInterpolatedStringHandler(36, 1);
        tooltipBuilder.AppendLiteral(Localization.StringTable.CachedString340());
        tooltipBuilder.AppendFormatted<int>(handler.mando.PosMem);
        tooltipBuilder.AppendLiteral(Localization.StringTable.CachedString341());
        frame.ToolTip = tooltipBuilder.ToStringAndClear();
        System.Windows.Controls.Border swatch = new System.Windows.Controls.Border{
            Background = new System.Windows.Media.SolidColorBrush(handler.color)
        };
        swatch.Width = GalveTec.Common.UIConstants.COLOR_BOX_SIZE;
        swatch.Height = GalveTec.Common.UIConstants.COLOR_BOX_SIZE;
        swatch.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        swatch.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        handler.border = swatch;
        frame.Child = handler.border;
        outer.Child = frame;
        frame.MouseDown += handler.OnPickColor;
        return outer;
    }

    private System.Windows.UIElement BuildLapTextBlock(int index, string text, GalveTec.Models.Mando mando, GalveTec.Models.Coche coche, GalveTec.Models.Piloto piloto, GalveTec.Models.Escuderia escuderia, int slot) {
        var handler = new GalveTec.MandosCochesPilotos.ClickInfoHandler();
        handler.owner = this;
        handler.index = index;
        handler.mando = mando;
        handler.coche = coche;
        handler.piloto = piloto;
        handler.escuderia = escuderia;
        handler.slot = slot;
        System.Windows.Controls.TextBlock label = new System.Windows.Controls.TextBlock {
            Text = text ?? Localization.StringTable.CachedString342()
        };
        label.Margin = new System.Windows.Thickness(0.0);
        label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        label.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        label.ToolTip = Localization.StringTable.CachedString343();
        label.TextWrapping = System.Windows.TextWrapping.Wrap;
        label.TextAlignment = System.Windows.TextAlignment.Center;
        label.FontSize = GalveTec.Common.UIConstants.DATA_FONT_SIZE;
        label.FontWeight = System.Windows.FontWeights.Bold;
        label.Background = System.Windows.Media.Brushes.LightYellow;
        label.Foreground = System.Windows.Media.Brushes.Black;
        label.Padding = new System.Windows.Thickness(6.0);
        handler.textBlock = label;
        handler.textBlock.MouseDown += handler.OnClick;
        return handler.textBlock;
    }

    private void ApplyMandoLabel(int index, System.Windows.Controls.TextBlock textBlock, GalveTec.Models.Mando mando, GalveTec.Models.Coche coche, GalveTec.Models.Piloto piloto, GalveTec.Models.Escuderia escuderia, int slot) {
        switch (index) {
            case 1:
                this.EditMandoName(textBlock, mando);
                return;
            case 3:
                this.EditCocheName(textBlock, coche);
                return;
            case 4:
                this.EditCocheNumber(textBlock, coche);
                return;
            case 9:
                this.EditPilotoNumber(textBlock, piloto);
                return;
            case 10:
                this.ChoosePilot(coche, slot);
                return;
            case 12:
                this.ChooseTeam(coche, slot);
                return;
        }
    }

    private System.Windows.UIElement BuildImageTile(string rutaImagen, string tipo, System.Action<string> onChosen, int index, GalveTec.Models.Coche coche = null, int slot = 0) {
        var handler = new GalveTec.MandosCochesPilotos.ImageClickHandler();
        handler.owner = this;
        handler.primaryText = rutaImagen;
        handler.secondaryText = tipo;
        handler.onChosen = onChosen;
        handler.coche = coche;
        handler.slot = slot;
        System.Windows.Controls.Border outer = new System.Windows.Controls.Border{
            Background = System.Windows.Media.Brushes.Transparent
        };
        outer.Margin = new System.Windows.Thickness(0.0);
        outer.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        outer.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        outer.Padding = new System.Windows.Thickness(1.0);
        System.Windows.Controls.Border frame = new System.Windows.Controls.Border{
            BorderBrush = System.Windows.Media.Brushes.Black,
            BorderThickness = new System.Windows.Thickness(1.0),
            Background = System.Windows.Media.Brushes.White,
            CornerRadius = new System.Windows.CornerRadius(GalveTec.Common.UIConstants.CORNER_RADIUS)
        };
        frame.Width = GalveTec.Common.UIConstants.IMAGE_CONTAINER_SIZE;
        frame.Height = GalveTec.Common.UIConstants.IMAGE_CONTAINER_SIZE;
        frame.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        frame.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        frame.Cursor = System.Windows.Input.Cursors.Hand;
        frame.ToolTip = handler.secondaryText == Localization.StringTable.CachedString83() ? Localization.StringTable.CachedString345() : Localization.StringTable.CachedString344();
        System.Windows.Controls.Image picture = new System.Windows.Controls.Image();
        picture.Width = GalveTec.Common.UIConstants.IMAGE_SIZE;
        picture.Height = GalveTec.Common.UIConstants.IMAGE_SIZE;
        picture.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        picture.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        picture.Stretch = System.Windows.Media.Stretch.Uniform;
        handler.image = picture;
        GalveTec.Common.CargarImagenSegura.EnControl(handler.image, handler.primaryText, handler.secondaryText);
        frame.Child = handler.image;
        outer.Child = frame;
        frame.MouseDown += handler.OnClick;
        return outer;
    }

    private void ApplyImageWithCoche(System.Windows.Controls.Image image, string ruta, string tipo, System.Action<string> onChosen, GalveTec.Models.Coche coche, int slot) {
        if (tipo == Localization.StringTable.CachedString83() && coche != null && slot > 0) {
            this.ChoosePilot(coche, slot);
            return;
        }
        this.PickImage(image, ruta, tipo, onChosen);
    }

    private void PickImage(System.Windows.Controls.Image image, string ruta, string tipo, System.Action<string> onChosen) {
        string carpeta = Localization.StringTable.CachedString34();
        string categoria = Localization.StringTable.CachedString34();
        string tipoNormalizado = tipo.ToLower();
        if (tipoNormalizado == Localization.StringTable.CachedString88()) {
            categoria = Localization.StringTable.CachedString6();
            carpeta = System.IO.Path.Combine(GalveTec.Common.VarGlobal.directorioImagenes, Localization.StringTable.CachedString6());
        }
        else if (tipoNormalizado == Localization.StringTable.CachedString83()) {
            categoria = Localization.StringTable.CachedString7();
            carpeta = System.IO.Path.Combine(GalveTec.Common.VarGlobal.directorioImagenes, Localization.StringTable.CachedString7());
        }
        else if (tipoNormalizado == Localization.StringTable.CachedString85()) {
            categoria = Localization.StringTable.CachedString346();
            carpeta = System.IO.Path.Combine(GalveTec.Common.VarGlobal.directorioImagenes, Localization.StringTable.CachedString8());
        }
        else {
            categoria = Localization.StringTable.CachedString347();
            carpeta = System.IO.Path.Combine(GalveTec.Common.VarGlobal.directorioImagenes, Localization.StringTable.CachedString347());
        }
        System.Windows.Media.Imaging.BitmapImage imagenPorDefecto = GalveTec.Common.CargarImagenSegura.ComoBitmapImage(Localization.StringTable.CachedString34(), tipo);
        string recursoPorDefecto = GalveTec.Common.CargarImagenSegura.ObtenerNombreRecursoPorDefecto(tipo);
        string seleccionActual = string.IsNullOrEmpty(ruta) ? Localization.StringTable.CachedString242() : ruta;
        var galeria = new GalveTec.GaleriaFotos(categoria, carpeta, seleccionActual, recursoPorDefecto, imagenPorDefecto);
        System.Nullable<bool> result = galeria.ShowDialog();
        if (result.GetValueOrDefault() && !string.IsNullOrEmpty(galeria.ImagenSeleccionada)) {
            if (galeria.ImagenSeleccionada == Localization.StringTable.CachedString242()) {
                try {
                    System.Windows.Media.Imaging.BitmapImage defaultBitmap = GalveTec.Common.CargarImagenSegura.ComoBitmapImage(Localization.StringTable.CachedString34(), tipo);
                    if (defaultBitmap != null) {
                        image.Source = defaultBitmap;
                        onChosen(string.Empty);
                    }
                }
                catch (System.Exception) {
                    this.LoadImageSafe(image, ruta, tipo);
                }
            }
            else {
                try {
                    System.Windows.Media.Imaging.BitmapImage chosenBitmap = this.LoadBitmapImage(galeria.ImagenSeleccionada);
                    if (chosenBitmap != null) {
                        image.Source = chosenBitmap;
                        onChosen(galeria.ImagenSeleccionada);
                    }
                }
                catch (System.Exception) {
                    this.LoadImageSafe(image, ruta, tipo);
                }
            }
        }
        else {
            this.LoadImageSafe(image, ruta, tipo);
        }
    }

    private void LoadImageSafe(System.Windows.Controls.Image image, string ruta, string tipo) {
        GalveTec.Common.CargarImagenSegura.EnControl(image, ruta, tipo);
    }

    private System.Windows.Media.Imaging.BitmapImage LoadBitmapImage(string path) {
        try {
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.UriSource = new System.Uri(path);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
        catch {
            return null;
        }
    }

    private System.Windows.UIElement BuildDorsalButton(string dorsal, string tipo, System.Action<string> onSelected, int index, GalveTec.Models.Coche coche = null, GalveTec.Models.Piloto piloto = null) {
        var context = new GalveTec.MandosCochesPilotos.DorsalContext();
        context.selectionKind = tipo;
        context.selectedCar = coche;
        context.owner = this;
        context.onItemSelected = onSelected;
        context.selectedDriver = piloto;
        System.Windows.Controls.TextBlock label = new System.Windows.Controls.TextBlock {
            Text = dorsal ?? Localization.StringTable.CachedString348()
        };
        label.Margin = new System.Windows.Thickness(0.0);
        label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        label.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        label.ToolTip = Localization.StringTable.CachedString349();
        label.TextWrapping = System.Windows.TextWrapping.Wrap;
        label.TextAlignment = System.Windows.TextAlignment.Center;
        label.FontSize = GalveTec.Common.UIConstants.DATA_FONT_SIZE;
        label.FontWeight = System.Windows.FontWeights.Bold;
        label.Background = System.Windows.Media.Brushes.LightYellow;
        label.Foreground = System.Windows.Media.Brushes.Black;
        label.Padding = new System.Windows.Thickness(6.0);
        context.selectionLabel = label;
        context.selectionLabel.MouseDown += context.OnItemMouseDown;
        return context.selectionLabel;
    }

    private System.Windows.UIElement BuildSlider(int value, System.Action<int> onValueChanged, int index) {
        var context = new GalveTec.MandosCochesPilotos.SliderContext();
        context.onValueChanged = onValueChanged;
        var panel = new System.Windows.Controls.StackPanel();
        panel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
        System.Windows.Controls.Slider slider = new System.Windows.Controls.Slider();
        slider.Value = value;
        slider.Minimum = 0.0;
        slider.Maximum = 100.0;
        slider.Width = GalveTec.Common.UIConstants.SLIDER_WIDTH;
        slider.Margin = new System.Windows.Thickness(2.0);
        slider.ToolTip = Localization.StringTable.CachedString350();
        context.valueSlider = slider;
        System.Windows.Controls.TextBlock valueLabel = new System.Windows.Controls.TextBlock {
            Text = value.ToString()
        };
        valueLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        valueLabel.FontWeight = System.Windows.FontWeights.Bold;
        valueLabel.Background = System.Windows.Media.Brushes.White;
        valueLabel.Padding = new System.Windows.Thickness(2.0, 0.0, 2.0, 0.0);
        valueLabel.FontSize = GalveTec.Common.UIConstants.LABEL_FONT_SIZE;
        context.valueText = valueLabel;
        panel.Children.Add(context.valueSlider);
        panel.Children.Add(context.valueText);
        context.valueSlider.ValueChanged += context.OnSliderValueChanged;
        return panel;
    }

    private System.Windows.UIElement BuildToggle(bool isOn, System.Action<bool> onToggled, int index) {
        var context = new GalveTec.MandosCochesPilotos.ToggleContext();
        context.onToggled = onToggled;
        System.Windows.Controls.Border track = new System.Windows.Controls.Border();
        track.Width = GalveTec.Common.UIConstants.TOGGLE_SWITCH_WIDTH;
        track.Height = GalveTec.Common.UIConstants.TOGGLE_SWITCH_HEIGHT;
        track.Background = isOn ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.LightCoral;
        track.CornerRadius = new System.Windows.CornerRadius(12.5);
        track.Margin = new System.Windows.Thickness(5.0);
        track.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        track.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        track.Cursor = System.Windows.Input.Cursors.Hand;
        context.toggleTrack = track;
        System.Windows.Shapes.Ellipse knob = new System.Windows.Shapes.Ellipse();
        knob.Width = GalveTec.Common.UIConstants.TOGGLE_CIRCLE_SIZE;
        knob.Height = GalveTec.Common.UIConstants.TOGGLE_CIRCLE_SIZE;
        knob.Fill = System.Windows.Media.Brushes.White;
        knob.Stroke = System.Windows.Media.Brushes.Gray;
        knob.StrokeThickness = 1.0;
        knob.HorizontalAlignment = isOn ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
        knob.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        knob.Margin = new System.Windows.Thickness(2.0);
        context.toggleKnob = knob;
        context.toggleTrack.Child = context.toggleKnob;
        context.toggleTrack.MouseDown += context.OnToggleClick;
        return context.toggleTrack;
    }

    private System.Windows.UIElement BuildCocheButton(int index, GalveTec.Models.Mando mando, GalveTec.Models.Coche coche) {
        var context = new GalveTec.MandosCochesPilotos.CocheButtonContext();
        context.owner = this;
        context.itemIndex = index;
        if (GalveTec.MandosCochesPilotos.mandoIcon == null) {
            GalveTec.MandosCochesPilotos.mandoIcon = this.LoadFirstAvailableImage(Localization.StringTable.CachedString351());
            GalveTec.MandosCochesPilotos.cocheIcon = this.LoadFirstAvailableImage(Localization.StringTable.CachedString352());
            GalveTec.MandosCochesPilotos.pilotoIcon = this.LoadFirstAvailableImage(Localization.StringTable.CachedString353());
            if (GalveTec.MandosCochesPilotos.mandoIcon?.CanFreeze ?? false) {
                GalveTec.MandosCochesPilotos.mandoIcon.Freeze();
            }
            if (GalveTec.MandosCochesPilotos.cocheIcon?.CanFreeze ?? false) {
                GalveTec.MandosCochesPilotos.cocheIcon.Freeze();
            }
            if (GalveTec.MandosCochesPilotos.pilotoIcon?.CanFreeze ?? false) {
                GalveTec.MandosCochesPilotos.pilotoIcon.Freeze();
            }
        }
        System.Windows.Controls.Button button = new System.Windows.Controls.Button();
        button.Width = GalveTec.Common.UIConstants.BUTTON_WIDTH;
        button.Height = GalveTec.Common.UIConstants.BUTTON_HEIGHT;
        button.Margin = new System.Windows.Thickness(5.0);
        button.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        button.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        button.ToolTip = Localization.StringTable.CachedString354() + mando.Nombre;
        button.Background = System.Windows.Media.Brushes.Transparent;
        button.BorderBrush = System.Windows.Media.Brushes.Transparent;
        button.BorderThickness = new System.Windows.Thickness(0.0);
        button.Cursor = System.Windows.Input.Cursors.Hand;
        button.Tag = context.itemIndex;
        context.actionButton = button;
        System.Windows.Controls.Image buttonImage = new System.Windows.Controls.Image();
        buttonImage.Width = GalveTec.Common.UIConstants.BUTTON_WIDTH;
        buttonImage.Height = GalveTec.Common.UIConstants.BUTTON_HEIGHT;
        buttonImage.Source = GalveTec.MandosCochesPilotos.mandoIcon;
        buttonImage.Stretch = System.Windows.Media.Stretch.Uniform;
        System.Runtime.CompilerServices.DefaultInterpolatedStringHandler nameBuilder = new System.Runtime.CompilerServices.DefaultInterpolatedStringHandler(15, 1);
        nameBuilder.AppendLiteral(Localization.StringTable.CachedString355());
        nameBuilder.AppendFormatted<int>(context.itemIndex);
        buttonImage.Name = nameBuilder.ToStringAndClear();
        context.buttonImage = buttonImage;
        context.actionButton.Content = context.buttonImage;
        context.actionButton.MouseEnter += context.ShowHoverImageIfReleased;
        context.actionButton.MouseLeave += context.ShowIdleImageIfReleased;
        context.actionButton.PreviewMouseDown += context.ShowPressedImage;
        context.actionButton.PreviewMouseUp += context.ShowHoverImageOnRelease;
        context.actionButton.LostMouseCapture += context.ShowIdleImage;
        context.actionButton.Click += context.OnActionClickAsync;
        return context.actionButton;
    }

    private System.Windows.Media.Imaging.BitmapImage LoadFirstAvailableImage(string fileName) {
        try {
            string[] candidates = new string[] {
                Localization.StringTable.CachedString356() + fileName,
                Localization.StringTable.CachedString357() + fileName,
                Localization.StringTable.CachedString358() + fileName,
                Localization.StringTable.CachedString359() + fileName,
                Localization.StringTable.CachedString360() + fileName,
                Localization.StringTable.CachedString361() + fileName
            };
            for (int index = 0; index < candidates.Length; index++) {
                string candidate = candidates[index];
                try {
                    System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new System.Uri(candidate, System.UriKind.Absolute);
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    return bitmap;
                }
                catch {
                }
            }
        }
        catch {
        }
        return null;
    }

    private System.Windows.Media.Imaging.BitmapImage RenderPlaceholderImage() {
        System.Windows.Media.DrawingVisual visual = new System.Windows.Media.DrawingVisual();
        using (System.Windows.Media.DrawingContext drawing = visual.RenderOpen()) {
            drawing.DrawRectangle(System.Windows.Media.Brushes.LightGray, null, new System.Windows.Rect(0.0, 0.0, 40.0, 40.0));
        }
        System.Windows.Media.Imaging.RenderTargetBitmap target = new System.Windows.Media.Imaging.RenderTargetBitmap(40, 40, 96.0, 96.0, System.Windows.Media.PixelFormats.Pbgra32);
        target.Render(visual);
        System.Windows.Media.Imaging.BitmapImage result = new System.Windows.Media.Imaging.BitmapImage();
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) {
            System.Windows.Media.Imaging.PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(target));
            encoder.Save(stream);
            stream.Seek(0L, System.IO.SeekOrigin.Begin);
            result.BeginInit();
            result.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            result.StreamSource = stream;
            result.EndInit();
        }
        return result;
    }

    private void LoadConfig() {
        try {
            if (System.IO.File.Exists(GalveTec.Common.VarGlobal.FullPatchGalveTecConfig)) {
                string json = System.IO.File.ReadAllText(GalveTec.Common.VarGlobal.FullPatchGalveTecConfig);
                this.cameraSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<GalveTec.MandosCochesPilotos.CameraSettings>(json) ?? new GalveTec.MandosCochesPilotos.CameraSettings();
            }
            else {
                this.cameraSettings = new GalveTec.MandosCochesPilotos.CameraSettings();
            }
            this.velocidadGeneral = this.cameraSettings.AjustesGenerales.VelocidadGeneral;
            this.brakeValue = this.cameraSettings.AjustesGenerales.FrenoGeneral;
            this.lucesGenerales = this.cameraSettings.AjustesGenerales.LucesGenerales;
            this.ScaleSlider.Value = this.velocidadGeneral;
            this.brakeSlider.Value = this.brakeValue;
            this.StatusLight.HorizontalAlignment = this.lucesGenerales ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
            this.SelectionBorder.Background = this.lucesGenerales ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.LightCoral;
            this.ScaleValueText.Text = this.velocidadGeneral.ToString();
            this.brakeLabel.Text = this.brakeValue.ToString();
        }
        catch (System.Exception) {
            this.ResetDefaults();
        }
    }

    private void ResetDefaults() {
        this.velocidadGeneral = 50;
        this.brakeValue = 50;
        this.lucesGenerales = false;
        this.ScaleSlider.Value = 50.0;
        this.brakeSlider.Value = 50.0;
        this.StatusLight.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        this.SelectionBorder.Background = System.Windows.Media.Brushes.LightCoral;
        this.ScaleValueText.Text = "50";
        this.brakeLabel.Text = "50";
    }

    private void SaveConfig() {
        try {
            GalveTec.MandosCochesPilotos.CameraSettings config = null;
            if (System.IO.File.Exists(GalveTec.Common.VarGlobal.FullPatchGalveTecConfig)) {
                config = Newtonsoft.Json.JsonConvert.DeserializeObject<GalveTec.MandosCochesPilotos.CameraSettings>(System.IO.File.ReadAllText(GalveTec.Common.VarGlobal.FullPatchGalveTecConfig));
            }
            // The file is read again so the camera fields the camera window saved meanwhile are kept.
            this.cameraSettings = config ?? this.cameraSettings;
            this.cameraSettings.AjustesGenerales = new GalveTec.MandosCochesPilotos.GeneralSettings {
                VelocidadGeneral = this.velocidadGeneral,
                FrenoGeneral = this.brakeValue,
                LucesGenerales = this.lucesGenerales
            };
            System.IO.File.WriteAllText(GalveTec.Common.VarGlobal.FullPatchGalveTecConfig, Newtonsoft.Json.JsonConvert.SerializeObject(this.cameraSettings, Newtonsoft.Json.Formatting.Indented));
        }
        catch (System.Exception ex) {
            this.LogEntry(ex.Message);
        }
    }

    private void OnSpeedChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
        try {
            this.velocidadGeneral = (int)this.ScaleSlider.Value;
            this.ScaleValueText.Text = this.velocidadGeneral.ToString();
        }
        catch (System.Exception) {
        }
    }

    private void OnBrakeChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
        try {
            this.brakeValue = (int)this.brakeSlider.Value;
            this.brakeLabel.Text = this.brakeValue.ToString();
        }
        catch (System.Exception) {
        }
    }

    private void OnLightsClicked(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        try {
            this.lucesGenerales = !(this.StatusLight.HorizontalAlignment == System.Windows.HorizontalAlignment.Right);
            this.StatusLight.HorizontalAlignment = this.lucesGenerales ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
            this.SelectionBorder.Background = this.lucesGenerales ? System.Windows.Media.Brushes.LightGreen : System.Windows.Media.Brushes.LightCoral;
        }
        catch (System.Exception) {
        }
    }

    private void OpenLinkDialog() {
        try {
            var dialog = new GalveTec.Vincular(this, this.dataRepository, this.bluetoothLink) {
                Owner = this,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
            System.Nullable<bool> result = dialog.ShowDialog();
            if (result.GetValueOrDefault()) {
                this.LogEntry(Localization.StringTable.CachedString362());
                _ = System.Threading.Tasks.Task.Run(() => this.SaveAsync());
            }
            else {
                GalveTec.Common.EstadoGlobal.EstadoActual = GalveTec.Common.EstadoAT.MCP_Listado;
            }
        }
        catch (System.Exception ex) {
            this.ShowError(Localization.StringTable.CachedString363() + ex.Message, Localization.StringTable.CachedString19());
            GalveTec.Common.EstadoGlobal.EstadoActual = GalveTec.Common.EstadoAT.MCP_Listado;
        }
    }

    private void ShowInfo(string text, string caption = "Información") {
        _ = System.Windows.MessageBox.Show(text, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    }

    private void ShowWarning(string text) {
        _ = System.Windows.MessageBox.Show(text, Localization.StringTable.CachedString220(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
    }

    private void ShowError(string text, string caption = "Error") {
        var dialog = new GalveTec.MandosCochesPilotos.ErrorDialogContext();
        dialog.message = text;
        dialog.title = caption;
        System.Windows.Application.Current.Dispatcher.Invoke(dialog.ShowMessage);
    }

    private void LogEntry(string text) {
        try {
            GalveTec.Models.vBitacora.Instance.AgregarEntrada(text + Localization.StringTable.CachedString189());
        }
        catch (System.Exception) {
        }
    }

    private void ReservedHook() {
    }
}
