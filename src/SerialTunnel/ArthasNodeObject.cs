/*
 * Pairs any object with a callback that takes the clicked object, typed by the nested
 * ArthasNodeClickDelegate.
 */
using System;

namespace SerialTunnel
{
    class ArthasNodeObject
    {
        public object Object;
        public ArthasNodeClickDelegate arthasNodeClicked;
        
        public ArthasNodeObject(object Object, ArthasNodeClickDelegate arthasNodeClicked)
        {
            this.Object = Object;
            this.arthasNodeClicked = arthasNodeClicked;
        }
        public delegate void ArthasNodeClickDelegate(object clicked);
    }
}
