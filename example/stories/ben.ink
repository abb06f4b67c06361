VAR invisible = false
Ben leans on the well, whistling.
"Lost? The tower is that way."
* [He seems friendly.]
  He grins and tips his hat.
* [He is hiding something.]
  He looks away, still whistling.
