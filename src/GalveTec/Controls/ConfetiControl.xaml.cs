/*
 * Animates falling confetti on a canvas that fills the control. Start clears the canvas and runs
 * two timers: a 50 ms tick that adds new pieces and moves existing ones, and an 8-second timer
 * that stops the ticking. Each piece's state is kept in _confetiPiezas next to its Shape on
 * ConfettiCanvas, and the two are always added and cleared together. After a stop, the pieces stay
 * where they are until the next Start clears them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace GalveTec.Controls
{
    public partial class ConfetiControl : UserControl
    {
        /// <summary>
        /// One shared generator supplies the count, position, size, colour and motion of every
        /// piece.
        /// </summary>
        private Random _random = new Random();
        private DispatcherTimer _animationTimer;
        private List<ConfettiParticle> _confetiPiezas = new List<ConfettiParticle>();
        /// <summary>
        /// Makes Start ignore calls during a run; the 8-second timer or Stop resets it.
        /// </summary>
        private bool _estaAnimando;

        /// <summary>
        /// A colour is picked uniformly from these for each piece, and the brushes are shared by
        /// all shapes.
        /// </summary>
        private readonly Brush[] _coloresConfeti = new Brush[] {
            new SolidColorBrush(Colors.Red),
            new SolidColorBrush(Colors.Gold),
            new SolidColorBrush(Colors.Blue),
            new SolidColorBrush(Colors.LimeGreen),
            new SolidColorBrush(Colors.Magenta),
            new SolidColorBrush(Colors.Cyan),
            new SolidColorBrush(Colors.Orange),
            new SolidColorBrush(Colors.White),
            new SolidColorBrush(Colors.Yellow),
            new SolidColorBrush(Colors.LightBlue)
        };

        public ConfetiControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // No iniciar la animación automáticamente
        }

        /// <summary>
        /// Inicia la animación de confeti
        /// </summary>
        public void Start()
        {
            // A second Start during a run does nothing and does not extend the 8 seconds.
            if (_estaAnimando)
                return;

            _estaAnimando = true;
            // The list and canvas are cleared together because each particle's Shape is a canvas
            // child.
            _confetiPiezas.Clear();
            ConfettiCanvas.Children.Clear();

            _animationTimer = new DispatcherTimer();
            // 50 ms is about 20 ticks per second, so a full run has about 160 ticks of 5 to 9 new
            // pieces each.
            _animationTimer.Interval = TimeSpan.FromMilliseconds(50);
            _animationTimer.Tick += AnimationTimer_Tick;
            _animationTimer.Start();

            // Detener la animación después de 8 segundos
            var stopTimer = new DispatcherTimer();
            stopTimer.Interval = TimeSpan.FromSeconds(8);
            // The lambda captures stopTimer so it can stop itself after firing once; it halts
            // ticking but removes no pieces.
            stopTimer.Tick += (s, e) => 
            {
                _animationTimer.Stop();
                _estaAnimando = false;
                stopTimer.Stop();
            };
            stopTimer.Start();
        }

        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            // Crear nuevos confetis
            int cantidadNuevos = _random.Next(5, 10);
            // Next(5, 10) excludes its upper bound, so each tick adds 5 to 9 pieces.
            for (int i = 0; i < cantidadNuevos; i++)
            {
                CrearConfeti();
            }

            // Animar confetis existentes
            for (int i = _confetiPiezas.Count - 1; i >= 0; i--)
            {
                // Walking the list backwards lets RemoveAt(i) drop a piece without skipping the
                // one after it.
                var confeti = _confetiPiezas[i];
                confeti.Advance();

                // Eliminar si está fuera de la pantalla
                if (confeti.Y > ActualHeight + 50)
                {
                    // On a control 600 px tall, a piece goes once its Y passes 650; it leaves the
                    // canvas and the list together.
                    ConfettiCanvas.Children.Remove(confeti.Shape);
                    _confetiPiezas.RemoveAt(i);
                }
                else
                {
                    // Actualizar posición en el Canvas
                    Canvas.SetLeft(confeti.Shape, confeti.X);
                    Canvas.SetTop(confeti.Shape, confeti.Y);

                    // Rotar el confeti
                    var rectangulo = confeti.Shape as Rectangle;
                    // Ellipses are never rotated, and when the angle is exactly 0 the last
                    // transform is left in place.
                    if (rectangulo != null && confeti.AnguloRotacion != 0)
                    {
                        var transform = new RotateTransform(confeti.AnguloRotacion);
                        // The pivot is the rectangle's centre, so a 10 px wide piece turns around
                        // X = 5.
                        transform.CenterX = (rectangulo.Width > 0 ? rectangulo.Width : 5) / 2;
                        transform.CenterY = (rectangulo.Height > 0 ? rectangulo.Height : 5) / 2;
                        rectangulo.RenderTransform = transform;
                    }
                }
            }
        }

        private void CrearConfeti()
        {
            // An exception while building a piece is swallowed, so that piece is skipped and the
            // tick goes on.
            try
            {
                // Posición inicial aleatoria en la parte superior
                double x = _random.NextDouble() * ActualWidth;
                // Starting 20 px above the top lets pieces slide into view.
                double y = -20;

                // Crear forma aleatoria o rectángulo
                Shape shape;
                // Next(0, 2) returns 0 or 1, so rectangles and circles are equally likely.
                if (_random.Next(0, 2) == 0)
                {
                    // Rectángulo
                    var rect = new Rectangle();
                    // Rectangles are 5 to 14 px wide and 3 to 9 px tall, because the upper bounds
                    // are exclusive.
                    rect.Width = _random.Next(5, 15);
                    rect.Height = _random.Next(3, 10);
                    rect.Fill = _coloresConfeti[_random.Next(_coloresConfeti.Length)];
                    rect.Opacity = 0.8;
                    shape = rect;
                }
                else
                {
                    // Círculo
                    int size = _random.Next(4, 12);
                    // Circles use one size, 4 to 11 px, for both width and height.
                    var ellipse = new Ellipse();
                    ellipse.Width = size;
                    ellipse.Height = size;
                    ellipse.Fill = _coloresConfeti[_random.Next(_coloresConfeti.Length)];
                    ellipse.Opacity = 0.8;
                    shape = ellipse;
                }

                ConfettiCanvas.Children.Add(shape);

                // Establecer posición inicial
                Canvas.SetLeft(shape, x);
                Canvas.SetTop(shape, y);

                // Crear propiedades de animación
                var confeti = new ConfettiParticle
                {
                    Shape = shape,
                    X = x,
                    Y = y,
                    VelocidadY = _random.Next(1, 8),
                    VelocidadX = (_random.NextDouble() - 0.5) * 3,
                    VelocidadAngular = _random.Next(-5, 5),
                    Amplitud = _random.NextDouble() * 30
                };

                // The piece falls 1 to 7 px per tick, turns -5 to 4 degrees per tick and sways
                // with an amplitude from 0 to 30.
                _confetiPiezas.Add(confeti);
            }
            catch (Exception)
            {
                // Error silencioso
            }
        }

        /// <summary>
        /// Detiene la animación de confeti
        /// </summary>
        public void Stop()
        {
            // Calling Stop before any Start does nothing, and it never removes pieces.
            if (_animationTimer != null)
            {
                _animationTimer.Stop();
                _estaAnimando = false;
            }
        }

        /// <summary>
        /// Holds one piece's position and motion. Advance changes only these numbers, and the tick
        /// handler copies them to the canvas.
        /// </summary>
        private class ConfettiParticle
        {
            public Shape Shape { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double VelocidadY { get; set; }
            public double VelocidadX { get; set; }
            public double VelocidadAngular { get; set; }
            public double Amplitud { get; set; }
            public double AnguloRotacion { get; set; }
            private int _contador;

            public void Advance()
            {
                Y += VelocidadY;
                _contador++;
                // The sway step is sin(count × 0.1) × Amplitud / 100, so with Amplitud 30 it is at
                // most 0.3 px and repeats about every 63 calls.
                X += Math.Sin(_contador * 0.1) * Amplitud / 100;
                // Adding to the angle and then taking 360 off turns 358 + 4 into 2.
                AnguloRotacion += VelocidadAngular;

                // Mantener ángulo en rango 0-360
                if (AnguloRotacion >= 360)
                    AnguloRotacion -= 360;
            }
        }
    }
}
