/*
 * Contracts for engine parts: objects updated by elapsed time, systems that also activate,
 * deactivate and dispose, and drawable layers whose visibility can be toggled.
 */
using System;
using System.Drawing;

namespace Cavemen.Engine
{
    #region ISystem

    public interface ISystem : IUpdate, IDisposable
    {
        bool IsActive { get; }
        void Activate();
        void Deactivate();
    }

    #endregion

    #region ILayer2D

    public interface ILayer2D
    {
        bool Visible { get; set; }
        void Draw(CGraphics target, Rectangle source, Rectangle destination);
    }

    #endregion

    #region IUpdate

    public interface IUpdate
    {
        void Update(float dt);
    }

    #endregion
}
