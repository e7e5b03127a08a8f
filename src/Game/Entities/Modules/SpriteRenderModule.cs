/*
 * A render module that stores sprite name, layer and state strings for its owner entity, and
 * starts with an empty private list of states.
 */
using System.Collections.Generic;


namespace GalsaNia.Core.Game.Entities.Modules
{
    public class SpriteRenderModule : IRenderModule
    {
        public string SpriteName { get; set; }

        List<string> _states;
        public string Layer { get; set; }
        public string State { get; set; }

        #region IEntityModule Members

        public GameEntity Owner { get; set; }

        #endregion

        #region IRenderModule Members

        public SpriteRenderModule()
        {
            _states = new List<string>();
        }

        #endregion
    }
}
