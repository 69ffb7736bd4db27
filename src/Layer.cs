/*
 * Line moves a segment by (vx, vy) on each update and counts updates in f. Layer has no members.
 */
using UnityEngine;

public class Layer
{
}

public class Line
{
    public int x0, y0, x1, y1, vx, vy, f, type;
    public bool is2Line;

    public void setLine(int x0, int y0, int x1, int y1, int vx, int vy, bool is2Line)
    {
        this.x0 = x0; this.y0 = y0; this.x1 = x1; this.y1 = y1; this.vx = vx; this.vy = vy;
        this.is2Line = is2Line;
    }

    public void update()
    {
        this.x0 += this.vx;
        this.x1 += this.vx;
        this.y0 += this.vy;
        this.y1 += this.vy;
        this.f++;
    }
}
