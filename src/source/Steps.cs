// SKELETON
using System;
using System.Drawing;

class Steps : Painted {
    public bool Active;
    public event Action Changed;
    public string Head, MinText, MaxText, Value;
    public Color ValueColor;
    public int Index;
    public void SetCount(int count, int index) { }
}
