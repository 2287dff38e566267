# Run by the Ipy effect every frame: a small quad whose colour and size follow the effect's timer.
glPushMatrix()
glLoadIdentity()
glDisable(GL_TEXTURE_2D)
size = 0.1 + Ipy.timer * 0.2
glColor3f(Ipy.timer, 0.3, 1.0 - Ipy.timer)
glBegin(GL_QUADS)
glVertex2f(0.6 - size, -0.6 - size)
glVertex2f(0.6 + size, -0.6 - size)
glVertex2f(0.6 + size, -0.6 + size)
glVertex2f(0.6 - size, -0.6 + size)
glEnd()
glPopMatrix()
