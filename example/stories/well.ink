VAR invisible = false
An old well at the edge of the square.
Its rope hangs down into the dark.
* [Something might live down there.]
  A cold breath rises from below.
  -> END
