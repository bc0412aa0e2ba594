# chats: christmas
VAR ChristmasContact = true
VAR PatreonMode = false

=== routeChristmas ===
= chat1
#chat: christmas
Hello from christmas. #sp: speaker
christmas0_0 #ph: speaker
-> wait

= wait
#chat: christmas
To be continued...
-> wait
