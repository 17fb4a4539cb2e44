/*
 * Builds one WPF TransformGroup from separate transform objects and keeps references to them, so
 * callers can change a single step, such as the rotation angle or a translation, and the group
 * reflects it. The group applies its children in the order they were added: resize, translate to
 * corner, rotate, the scale named skewing, move center, a Y flip, translate to anchors, then the Y
 * flip again.
 */
using System.Windows.Media;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    public class TransformGroupData
    {
        public TransformGroupData()
        {
            _transformGroup = new TransformGroup();

            _rotateTransformView = new RotateTransform();
            _resizeTransformView = new ScaleTransform();
            _translateToCornerTransformView = new TranslateTransform();
            _moveCenterTransformView = new TranslateTransform();
            _translateToAnchorsTransformView = new TranslateTransform();
            _visualInteractionSkewingView = new ScaleTransform();


            // The order matters: if the rotation came before the translation to the corner, the
            // rotation would also turn that offset. Because translate to anchors sits between two
            // (1,-1) flips, its Y acts reversed: a point (x,y) ends at (x+X, y-Y), so a Y of 10
            // moves the content by -10.
            _transformGroup.Children.Add(_resizeTransformView);
            _transformGroup.Children.Add(_translateToCornerTransformView);
            _transformGroup.Children.Add(_rotateTransformView);
            _transformGroup.Children.Add(_visualInteractionSkewingView);
            _transformGroup.Children.Add(_moveCenterTransformView);
            // _flipTransform is a static field that is set before any instance is built, so it is
            // not null here; the same object is added twice and is shared by every
            // TransformGroupData.
            _transformGroup.Children.Add(_flipTransform);
            _transformGroup.Children.Add(_translateToAnchorsTransformView);
            _transformGroup.Children.Add(_flipTransform);
        }

        /// <summary>
        /// Replacing the group or any transform through these setters does not change the group's
        /// children, so the group keeps the objects added in the constructor.
        /// </summary>
        public TransformGroup TransformGroup
        {
            get { return _transformGroup; }
            set { _transformGroup = value; }
        }

        public RotateTransform RotateTransformView
        {
            get { return _rotateTransformView; }
        }

        public ScaleTransform ResizeTransformView
        {
            get { return _resizeTransformView; }
            set { _resizeTransformView = value; }
        }

        public TranslateTransform TranslateToCornerTransformView
        {
            get { return _translateToCornerTransformView; }
            set { _translateToCornerTransformView = value; }
        }

        public TranslateTransform MoveCenterTransformView
        {
            get { return _moveCenterTransformView; }
            set { _moveCenterTransformView = value; }
        }

        public TranslateTransform TranslateToAnchorsTransformView
        {
            get { return _translateToAnchorsTransformView; }
            set { _translateToAnchorsTransformView = value; }
        }

        public ScaleTransform VisualInteractionSkewingView
        {
            get { return _visualInteractionSkewingView; }
            set { _visualInteractionSkewingView = value; }
        }

        private TransformGroup _transformGroup;

        private RotateTransform _rotateTransformView;
        private ScaleTransform _resizeTransformView;
        private TranslateTransform _translateToCornerTransformView;
        private TranslateTransform _moveCenterTransformView;
        private TranslateTransform _translateToAnchorsTransformView;
        private ScaleTransform _visualInteractionSkewingView;

        private static ScaleTransform _flipTransform = new ScaleTransform(1, -1);
    }
}
