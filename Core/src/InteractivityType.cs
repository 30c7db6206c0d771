/*
 * Declares the settings a logic object type carries for an interaction: its kind, up to three
 * object aliases, an object action, helper text, an interaction name and a switch material. There
 * is no logic here. Each property only wraps a private field marked [FieldSerialize], and other
 * code reads the values.
 */
using Engine;
using Engine.MathEx;
using Engine.EntitySystem;
using Engine.Utils;
using Engine.PhysicsSystem;
using Engine.MapSystem;
using Engine.Renderer;
using Engine.SoundSystem;
using System.ComponentModel;
using GameEntities;
using Game;

namespace Core
{
    public class InteractivityType : LogicObjectType
    {
        /// <summary>
        /// [DefaultValue] is metadata and does not set the field. Only switchMaterial has an
        /// initializer, so the other fields are null until assigned or loaded, not "None" or "".
        /// </summary>
        [DefaultValue("None")]
        public string Interaction
        {
            get { return interaction; }
            set
            {
                interaction = value;
            }
        }
        [FieldSerialize]
        string interaction;

        [DefaultValue("None")]
        public string ObjectAlias
        {
            get { return objectAlias; }
            set { objectAlias = value; }
        }
        [FieldSerialize]
        string objectAlias;

        [DefaultValue("None")]
        public string ObjectAlias2
        {
            get { return objectAlias2; }
            set { objectAlias2 = value; }
        }
        [FieldSerialize]
        string objectAlias2;

        [DefaultValue("None")]
        public string ObjectAlias3
        {
            get { return objectAlias3; }
            set { objectAlias3 = value; }
        }
        [FieldSerialize]
        string objectAlias3;

        [DefaultValue("None")]
        public string ObjectAction
        {
            get { return objectAction; }
            set { objectAction = value; }
        }
        [FieldSerialize]
        string objectAction;

        [DefaultValue("")]
        public string HelperText
        {
            get { return helperText; }
            set { helperText = value; }
        }
        [FieldSerialize]
        private string helperText;

        [DefaultValue("")]
        public string InteractionName
        {
            get { return interactionName; }
            set { interactionName = value; }
        }
        [FieldSerialize]
        private string interactionName;

        /// <summary>
        /// Starts as an empty string, which matches its DefaultValue.
        /// </summary>
        [DefaultValue("")]
        public string SwitchMaterial
        {
            get { return switchMaterial; }
            set { switchMaterial = value; }
        }
        [FieldSerialize]
        private string switchMaterial = "";

    }
}
