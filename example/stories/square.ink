VAR invisible = false
The town square, paved in worn stone.
A fountain murmurs at its centre.
* [Coins glint under the water.]
  Someone made a great many wishes here.
* [The pigeons watch you closely.]
  They expect bread.
