# chats: lisa
VAR LisaContact = true
VAR PatreonMode = false

=== route2 ===
= root1
#chat: lisa
Hi, I'm Lisa. #sp: speaker
{PatreonMode: Thanks for your support!|See you in class.} #sp: speaker
route2_0 #ph: speaker
-> wait

= bonus
#chat: lisa
A bonus for supporters. #sp: speaker
-> END

= wait
#chat: lisa
To be continued...
-> wait
