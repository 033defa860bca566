namespace Microsoft.Xna.Framework.Storage { }
