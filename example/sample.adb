ECHO,Sample script (line %LINE%)
SHELL,uname -sr
ECHO,device: %RESULT%
PROGRESS,50
MENU,Sample menu,Say hello,List /
CASE,1
ECHO,hello
CASE,2
SHELL,ls /
ECHO,%RESULT%
ELSE
ECHO,nothing chosen
END
EXIT,0
