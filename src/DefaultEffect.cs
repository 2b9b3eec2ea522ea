/*
 * Wraps an existing Effect and exposes its World, View, Projection and DiffuseColor shader
 * parameters as typed properties, so it satisfies IEffectMatrices. Parameter handles are looked up
 * by name once in the constructor, and each property get or set goes straight to the shader.
 * Vertex colouring is a switch kept in a C# field and mirrored into the ShaderIndex parameter.
 */
#region Using Statements

using System.Diagnostics.Contracts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace BrothersForeverNS
{
    internal class DefaultEffect : Effect, IEffectMatrices
    {
        EffectParameter world;
        EffectParameter projection;
        EffectParameter view;

        EffectParameter shaderIndex;
        EffectParameter diffuseColor;

        bool isVertexColoringEnabled;

        /// <summary>
        /// Each handle is fetched by its exact shader parameter name, so renaming a parameter in
        /// the shader requires a matching change here.
        /// </summary>
        public DefaultEffect(Effect effect)
          : base(effect)
        {
            world = Parameters["World"];
            projection = Parameters["Projection"];
            view = Parameters["View"];
            shaderIndex=Parameters["ShaderIndex"];
            diffuseColor = Parameters["DiffuseColor"];
        }

        public Matrix World
        {
            get { return world.GetValueMatrix(); }
            set { world.SetValue(value); }
        }

        public Matrix View
        {
            get { return view.GetValueMatrix(); }
            set { view.SetValue(value); }
        }

        public Matrix Projection
        {
            get { return projection.GetValueMatrix(); }
            set { projection.SetValue(value); }
        }

        public Vector3 DiffuseColor
        {
            get { return diffuseColor.GetValueVector3(); }
            set { diffuseColor.SetValue(value); }
        }

        /// <summary>
        /// The getter returns the cached bool, not the shader value. ShaderIndex is written only
        /// when this setter runs: 1 when colouring is on, 0 when it is off.
        /// </summary>
        public bool IsVertexColoringEnabled
        {
            get { return isVertexColoringEnabled; }
            set
            {
                isVertexColoringEnabled = value;
                // Recompute which technique should now be used.
                if (isVertexColoringEnabled)
                    shaderIndex.SetValue(1);
                else
                    shaderIndex.SetValue(0);
            }
        }
    }
}
