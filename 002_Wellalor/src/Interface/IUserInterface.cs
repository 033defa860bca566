/*
 * Base class for interface elements: it tracks a parent, an opacity and whether the element is
 * showing. Its Update, Draw and OnShowingChanged hooks do nothing here and are meant for
 * subclasses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;



namespace Wellalor.Interface
{
    public class IUserInterface
    {
        protected IUserInterface _Parent = null;

        protected bool _Showing = false;
        protected float _Opacity = 0;
        protected bool _WasShowing = false;

        public IUserInterface()
        {
        }

        public float Opacity
        {
            get
            {
                return _Opacity;
            }
            set
            {
                _Opacity = value;
            }
        }

        public bool Showing
        {
            get
            {
                return _Showing;
            }
            set
            {
                // OnShowingChanged runs only on a real change, and during it _WasShowing tells
                // whether the element was shown before; it is reset afterwards. Setting true while
                // already true fires nothing and leaves _WasShowing true.
                if (_Showing) _WasShowing = true;

                bool Changed = _Showing;
                _Showing = value;
                if (Changed != _Showing)
                {
                    OnShowingChanged();
                    _WasShowing = false;
                }
            }
        }

        public virtual void OnShowingChanged()
        {
        }

        public virtual void Update()
        {
        }
        public virtual void Draw(SpriteBatch SpriteBatch)
        {
        }
    }
}
